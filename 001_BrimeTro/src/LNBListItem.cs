/*
 * Holds one device's LNB power setting for display. It keeps a device name and id, an on/off flag
 * that LNBSwitch flips in place and GetONOFF_Status turns into a localized label, and a UTC
 * timestamp used only to order items newest first.
 */
using System;
using System.IO.Compression;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using System.IO;               // テキストファイルの読込みとか削除とか 2005/09/26 付加
using System.Xml.XPath;        // 2005/09/27 付加

namespace BrimeTro
{
    /// <summary>
    /// LNB電源設定の表示を行うデータモデルです。
    /// </summary>
    public sealed class LNBListItem
        : IComparable
    {
        private readonly SettingApplication mailClient;

        /// <summary>
        /// These fields are public and writable, so callers can change them without going through
        /// LNBSwitch; DeviceName reads deviceName directly.
        /// </summary>
        public String deviceName;
        public String deviceId;
        public Boolean lnbONOFF;
        private readonly DateTime date;

        /// <summary>
        /// LNBListItem を初期化します。
        /// </summary>
        /// <param name="ticks">FileTimeUTC</param>
        public LNBListItem(SettingApplication mailClient, String aDeviceID, string devName, bool alnbONOFF, long ticks)
        {
            this.mailClient = mailClient;
            this.deviceName = devName;
            this.lnbONOFF = alnbONOFF;
            this.deviceId = aDeviceID;
            // The ticks are a Windows file time, and a negative or out-of-range value makes
            // FromFileTimeUtc throw.
            date = DateTime.FromFileTimeUtc(ticks);
        }

        /// <summary>
        /// デバイス名
        /// </summary>
        public String DeviceName
        {
            get { return deviceName; }
        }

        /// <summary>
        /// オンかオフ
        /// </summary>
        public String GetONOFF_Status()
        {
            if (lnbONOFF == true)
            {
                return Resources.Power_ON;
            }
            return Resources.Power_OFF;
        }

        /// <summary>
        /// オンとオフを切り替える
        /// </summary>
        public void LNBSwitch()
        {
           lnbONOFF = !lnbONOFF;
        }

        /// <summary>
        /// 選択された場合
        /// </summary>
        public void Select()
        {
        }

        /// <summary>
        /// 日を付けて確認
        /// </summary>
        public int CompareTo(object obj)
        {
            LNBListItem myObj = obj as LNBListItem;
            if (myObj == null)
            {
                throw new ArgumentException("Argument not a MailItem");
            }

            // Orders newest first: if this item is 30 seconds older than obj the result is 30, so
            // this sorts after it; fractions are truncated, so items under a second apart compare
            // equal.
            return (int)((myObj.date - date).TotalSeconds);
        }
    }
}
