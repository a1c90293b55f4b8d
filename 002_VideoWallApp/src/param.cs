/*
 * Display names for eleven EDID choices: six presets pairing a resolution with 2CH or MCH, one
 * custom entry, and four that copy outputs A to D, kept in this order in a static, writable array.
 */
namespace VideoWallApp
{
    public class Param
    {
        public static string[] EDID_DEFAULT_NAMES = { "FHD / 2CH" 
                                                    , "FHD / MCH" 
                                                    , "4K UHD / 2CH" 
                                                    , "4K UHD / MCH" 
                                                    , "4K UHD+ / 2CH" 
                                                    , "4K UHD+ / MCH" 
                                                    , "Custom EDID 1" 
                                                    , "Copy Output A" 
                                                    , "Copy Output B" 
                                                    , "Copy Output C" 
                                                    , "Copy Output D"
        };
    }
}
