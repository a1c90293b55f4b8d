/*
 * Declares the two callback signatures controllers use to report a boolean state or a text
 * message.
 */
namespace ConnLib
{
	public delegate void StateHandler(object sender, bool bState);
	public delegate void MessageHandler(object sender, string strMessage);
}
