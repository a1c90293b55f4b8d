/*
 * Holds one wall entry's identity, control type, display text and discovery record, and raises
 * change notifications for Id and IsConnected. The non-default constructors each set Type and
 * Content for one kind of entry. Every constructor leaves DetailInfo non-null, creating an empty
 * DiscoveryInfo where none is given.
 */
using System;
using System.Windows;

namespace VideoWallApp
{
    /// <summary>
    /// Describes one entry in the wall: a unit with an id, a serial port by name, or a discovered
    /// device by IP.
    /// </summary>
    public class DetailModel : BaseModel
    {
        private int m_nId;
        public int Id
        {
            get { return m_nId; }
            set
            {
                if (m_nId == value)
                {
                    return;
                }
                m_nId = value;
                OnPropertyChanged("Id");
            }
        }

        public ConnLib.Param.CTRL_TYPE Type { get; private set; }
        public string Content { get; private set; }

        public DiscoveryLib.DiscoveryInfo DetailInfo { get; private set; }

        private bool m_bIsConnected;
        public bool IsConnected
        {
            get { return m_bIsConnected; }
            set
            {
                if (m_bIsConnected == value)
                {
                    return;
                }
                m_bIsConnected = value;
                OnPropertyChanged("IsConnected");

                // HexColor is announced as well, so anything bound to it refreshes whenever the
                // connection state flips.
                OnPropertyChanged("HexColor");
            }
        }

        public DetailModel()
        {
            DetailInfo = new DiscoveryLib.DiscoveryInfo();
        }

        public DetailModel(int index, ConnLib.Param.CTRL_TYPE type, string content, DiscoveryLib.DiscoveryInfo info = null)
        {
            if (info == null)
            {
                info = new DiscoveryLib.DiscoveryInfo();
            }

            // Going through the setter raises Id's change notification here unless index is 0.
            Id = index;
            Type = type;
            Content = content;
            DetailInfo = info;
        }

        /// <summary>
        /// Serial ports keep Id at 0 and carry only the port name.
        /// </summary>
        public DetailModel(string name)
        {
            Type = ConnLib.Param.CTRL_TYPE.RS232;
            Content = name;
            DetailInfo = new DiscoveryLib.DiscoveryInfo();
        }

        public DetailModel(DiscoveryLib.DiscoveryInfo info)
        {
            if (info == null)
            {
                info = new DiscoveryLib.DiscoveryInfo();
            }

            // Discovered devices become Telnet entries whose Content is the IP address, and their
            // Id stays 0. A null info yields an empty record, and Content takes that record's
            // sIpAddr.
            Type = ConnLib.Param.CTRL_TYPE.TELNET;
            Content = info.sIpAddr;
            DetailInfo = info;
        }

    }
}
