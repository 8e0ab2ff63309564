/*
 * Holds one received mail for display: the raw body, a one-line title cut from it, the receive
 * time, a card serial, an address string and a CN number. For CN notices it also holds the current
 * CN text, tuner name and device id. Both constructors derive the title the same way, and the
 * shorter one leaves the CN-notice strings null. Select hands the item back to the owning
 * SettingApplication, and CompareTo orders items newest first.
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
    /// メールの表示を行うデータモデルです。
    /// </summary>
    public sealed class MailItem
        : IComparable
    {
        private readonly DateTime date;
        private readonly SettingApplication mailClient;
        private readonly string bcasStr;
        private readonly string mailStr;
        private readonly string title;
        private readonly string body;
        private readonly int cn;

        private readonly String curCN;
        private readonly String tunername;
        private readonly String deviceId;
        /// <summary>
        /// MailItemModelを初期化します。
        /// </summary>
        /// <param name="mailStr">Mailのアドレス</param>
        /// <param name="ticks">FileTimeUTC</param>
        public MailItem(SettingApplication mailClient, string bcasStr, string mailStr, long ticks, string body, int cnn)
        {
            this.mailClient = mailClient;
            this.bcasStr = bcasStr;
            this.mailStr = mailStr;
            this.body = body;
            // FromFileTimeUtc throws for a negative or out-of-range ticks value, so a bad
            // timestamp fails construction.
            date = DateTime.FromFileTimeUtc(ticks);
            this.cn = cnn;
            // Only exact Environment.NewLine sequences are stripped, so a lone line feed survives
            // where NewLine is CR LF; a null body throws here.
            string BODYTEXT = body.Replace(System.Environment.NewLine, string.Empty);
            // Example: a 250-character body becomes a title of its first 100 characters once line
            // breaks are removed; a body of 100 or fewer characters, or an empty one, is used
            // whole.
            if (!string.IsNullOrEmpty(BODYTEXT) && BODYTEXT.Length > 100)
            {
                this.title = BODYTEXT.Substring(0, 100);
            }
            else
            {
                this.title = BODYTEXT;
            }
        }

        /// <summary>
        /// MailItemModelを初期化します。(beta20 CN通知用)
        /// </summary>
        /// <param name="mailStr">Mailのアドレス</param>
        /// <param name="ticks">FileTimeUTC</param>
        public MailItem(SettingApplication mailClient, string bcasStr, string mailStr, long ticks, string body, int cnn, String curcn, String atunername, String adeviceId)
        {
            this.mailClient = mailClient;
            this.bcasStr = bcasStr;
            this.mailStr = mailStr;
            this.body = body;
            date = DateTime.FromFileTimeUtc(ticks);
            this.cn = cnn;

            string BODYTEXT = body.Replace(System.Environment.NewLine, string.Empty);
            if (!string.IsNullOrEmpty(BODYTEXT) && BODYTEXT.Length > 100)
            {
                this.title = BODYTEXT.Substring(0, 100);
            }
            else
            {
                this.title = BODYTEXT;
            }
             // Only this constructor sets the CN-notice fields; items built with the other keep
             // CurCN, TunerName and DeviceId null.
             curCN=curcn;
            tunername = atunername;
            deviceId = adeviceId;
        }
        /// <summary>
        /// CN表示の表題
        /// </summary>
        public String CNTitle
        {
            get
            {
                // Built on each read by appending "(CN)" to the Sensity resource string; it does
                // not depend on this item's values.
                return Resources.Sensity + "(CN)";
            }
        }
        /// <summary>
        /// 現在のCN値
        /// </summary>
        public String CurCN
        {
            get { return curCN; }
        }
        /// <summary>
        /// Receiver ID
        /// </summary>
        public String DeviceId
        {
            get { return deviceId; }
        }
        /// <summary>
        /// 本文
        /// </summary>
        public string Body
        {
            get { return body; }
        }

        /// <summary>
        /// メール受信日時
        /// </summary>
        public string Date
        {
            // Formats the stored UTC value without converting it to local time, using the current
            // culture's long date pattern, so the time of day is not shown.
            get { return date.ToLongDateString(); }
        }

        /// <summary>
        /// Tuner名称
        /// </summary>
        public String TunerName
        {
            get { return tunername; }
        }

        /// <summary>
        /// 題名部分
        /// </summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// CN再通知用
        /// </summary>
        public int CN
        {
            get { return cn; }
        }
        /// <summary>
        /// Bcasカードのシリアル
        /// </summary>
        internal string BcasStr
        {
            get { return bcasStr; }
        }

        /// <summary>
        /// 指定のメールを表示するメソッドを呼び出します
        /// </summary>
        public void Select()
        {
            // Delegates to SettingApplication.SelectMail with this item; nothing is stored here.
            mailClient.SelectMail(this);
        }

        /// <summary>
        /// Mailのアドレス
        /// </summary>
        internal string MailStr
        {
            get { return mailStr; }
        }

        /// <summary>
        /// MailItem の時刻で降順に大小比較を行います。
        /// </summary>
        /// <param name="obj">比較対象</param>
        /// <returns>左のほうが大きい</returns>
        public int CompareTo(object obj)
        {
            MailItem myObj = obj as MailItem;
            if (myObj == null)
            {
                throw new ArgumentException("Argument not a MailItem");
            }

            // Descending by time: for this at 10:00:00 and obj at 10:00:30 the result is 30, so
            // this sorts after obj; sub-second differences truncate to 0.
            return (int)((myObj.date - date).TotalSeconds);
        }
    }
}
