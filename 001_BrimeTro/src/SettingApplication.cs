/*
 * Backs the settings pages of a Media Center add-in with data read from and written to the
 * registry. Switch entries come from the enabled subkeys of the LNBPower key into lnbList, where
 * currentdeviceIndex picks the entry that TurnONOff_LNB flips and writes back. function1_action,
 * driven by showPrev and showNext, picks the currentDeviceID-th device under the Information key
 * whose values name a tuner. It turns that device's string values into mailList entries, each with
 * a channel name from fixed tables and a level scaled by the device's sensitivity points. The four
 * function2 flags start at 255 and are read and defaulted by LoadSetting, which StartSettingClient
 * runs before opening the menu page; each action then toggles or steps one flag and stores it
 * under the current user.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

using Microsoft.Win32;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;

using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace BrimeTro
{
    /// <summary>
    /// Keeps two separate device cursors: currentdeviceIndex walks lnbList, while currentDeviceID
    /// counts devices under regKeyName that chkdeviceOpen accepts. It derives from ModelItem, whose
    /// FirePropertyChanged tells bound markup to read a property again, so list and selection
    /// changes must be announced through it.
    /// </summary>
    public class SettingApplication : ModelItem
    {
        /// <summary>
        /// Root of the per-device subkeys read by countDeviceNum, chkdeviceOpen and
        /// function1_action. DeleteMail also writes under it, through CreateSubKey, so the key is
        /// created if it is missing.
        /// </summary>
        private readonly string regKeyName = 
			@"SOFTWARE\CALREBEX\Information";
        /// <summary>
        /// Each subkey is one device with DeviceEnable, DeviceName and LNBONOFF values. Only a
        /// device whose DeviceEnable is 1 is counted and listed.
        /// </summary>
        private readonly string regKeyName_LNB = @"SOFTWARE\CALREBEX\LNBPower";
        /// <summary>
        /// Opened under HKEY_CURRENT_USER, unlike the other two keys, which are opened under
        /// HKEY_LOCAL_MACHINE. It holds the four function2 values and Count_Down.
        /// </summary>
        private readonly string regKeyName_Function2 = @"SOFTWARE\CALREBEX\ScheduleEvent";
        /// <summary>
        /// Rebuilt by function1_action with one MailItem per recognised tuner line of the current
        /// device; DeleteMail removes entries from it.
        /// </summary>
        private readonly ArrayListDataSet mailList;
        /// <summary>
        /// One LNBListItem per enabled device, in GetSubKeyNames order; it is cleared and refilled
        /// by loadLNB_Setting.
        /// </summary>
        private readonly ArrayListDataSet lnbList;
	    private readonly JIS8Decoder jis8decoder;

        /// <summary>
        /// Entry whose title and body SelectedTitle and SelectedBody expose; null means nothing is
        /// selected and both give an empty string.
        /// </summary>
        private MailItem selectedMail;
        private AddInHost host;
        private HistoryOrientedPageSession session;
        /// <summary>
        /// Holds 1 or 0. It is set from the first listed device on load, flipped in memory by
        /// SwitchLNB and read by GetLnbStatus.
        /// </summary>
        private int LNBonoff = 0;

        /// <summary>
        /// Position in lnbList. It is reset to 0 on every reload and wrapped by
        /// ShowPWPreviousDevice and ShowPWNextDevice.
        /// </summary>
        private int currentdeviceIndex=0;
        /// <summary>
        /// Zero-based ordinal among the devices chkdeviceOpen accepts, in subkey order;
        /// function1_action lists the device at this ordinal.
        /// </summary>
        private uint currentDeviceID=0;
        /// <summary>
        /// Cached result of countDeviceNum. While it is 0, DeviceNumber shows the no-device text.
        /// </summary>
        private uint totalDeviceNum=0;

        /// <summary>
        /// The start value 255 marks a flag that has not been loaded; LoadSetting replaces it with
        /// 0 unless the registry holds a value.
        /// </summary>
        private int function2_1_flag = 0xFF; // 0: 1 ON, 1: 2 ON 10:default
        private int function2_2_flag = 0xFF; // 0: 1 ON, 1: 2 ON 10:default
        private int function2_3_flag = 0xFF; // 0: 1 ON, 1: 2 ON 10:default
        private int function2_4_flag = 0xFF; // 0: 1 ON, 1: 2 ON 10:default


        /// <summary>
        /// Count from the last loadLNB_Setting. checkDeviceNumberChanged compares it with a fresh
        /// count to decide whether to reload.
        /// </summary>
        private int numberOfdeviceForPower = 0;

        /// <summary>
        /// Flipped on every function1_action call, so the device count there is checked again on
        /// alternate calls only.
        /// </summary>
        private Boolean needtoReadTotal = false;

        /// <summary>
        /// Loads the switch list at once, so lnbList and LNBonoff are ready before a page binds.
        /// The tuner list and the function2 flags stay unloaded until function1_action and
        /// LoadSetting run.
        /// </summary>
        public SettingApplication(HistoryOrientedPageSession session, 
            AddInHost host)
        {
            this.session = session;
            this.host = host;
            this.mailList = new ArrayListDataSet();
            this.jis8decoder = new JIS8Decoder();

		    this.lnbList = new ArrayListDataSet();
            loadLNB_Setting();
        }
        
        /// <summary>
        /// Gives null when there is no host; DeleteMail checks this before it opens a dialog.
        /// </summary>
        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get
            {
                if (this.host == null)
                    return null;

                return this.host.MediaCenterEnvironment;
            }
        }

        /// <summary>
        /// Counts by the same DeviceEnable == 1 test that loadLNB_Setting uses to fill lnbList, so
        /// with an unchanged registry the count equals TotalDeviceNumber. Returns 0 when the
        /// LNBPower key is absent.
        /// </summary>
        public int GetPowerDeviceNumber()
        {
            int TotalNumberOfdevice = 0;

            using (RegistryKey rkTop = 
                   Registry.LocalMachine.OpenSubKey(this.regKeyName_LNB))
            {
                if(rkTop == null)
                    return 0;

                foreach (string strSubKey in rkTop.GetSubKeyNames())
                {
                    if(strSubKey != null)
                    {
                        using(RegistryKey tmpKey = 
                              Registry.LocalMachine.OpenSubKey(
                              this.regKeyName_LNB + @"\" + strSubKey))
                        {
                            // A missing DeviceEnable value reads as the default 0, so that device
                            // is not counted.
                            uint canPower = Convert.ToUInt32(
                                           tmpKey.GetValue("DeviceEnable", 0));

                            if(canPower == 1)
                                TotalNumberOfdevice++;
                        }
                    }
                }
            }

            return TotalNumberOfdevice;
        }

        /// <summary>
        /// Reloads only when the number of enabled devices differs. If the enabled set changes but
        /// its size stays the same, lnbList is kept as it was.
        /// </summary>
        public void checkDeviceNumberChanged()
        {
            if(numberOfdeviceForPower == GetPowerDeviceNumber())
                return;

            loadLNB_Setting();        
        }
        
        public void loadLNB_Setting()
        {
            // Clearing the list and resetting the cursor first means repeated calls never
            // duplicate entries or leave the cursor past the end.
            lnbList.Clear();
            currentdeviceIndex = 0;
            // Stored here so that checkDeviceNumberChanged has a count to compare against later.
            numberOfdeviceForPower = GetPowerDeviceNumber();

            using(RegistryKey rkTop = 
                  Registry.LocalMachine.OpenSubKey(this.regKeyName_LNB))
            {
                if(rkTop == null)
                    return;

                foreach(string strSubKey in rkTop.GetSubKeyNames())
                {
                    if(strSubKey != null)
                    {
                        using(RegistryKey tmpKey = 
                              Registry.LocalMachine.OpenSubKey(
                                       this.regKeyName_LNB + @"\" + strSubKey))
                        {
                            // DeviceName is read with a null default, so a device without one is
                            // listed with a null name.
                            string devName = 
                                   tmpKey.GetValue("DeviceName", null) as string;
                            uint status = 
                                   Convert.ToUInt32(tmpKey.GetValue("LNBONOFF",0));
                            uint enable = 
                                   Convert.ToUInt32(tmpKey.GetValue("DeviceEnable",0));

                            Boolean lnbstatus;

                            // Disabled devices are left out entirely, so list positions count
                            // enabled devices only. An LNBONOFF of 1 means on; any other value, or
                            // a missing one, means off.
                            if(enable == 1)
                            {
                                if(status == 1) lnbstatus = true;
                                else lnbstatus = false;

                                // The subkey name is passed as the entry's identifier; saveStatus
                                // later matches it against the subkey names.
                                lnbList.Add(new LNBListItem(this, strSubKey, 
                                                           devName, 
                                                           lnbstatus, 
                                                           0));
                            }
                        }
                    }
                }
                
                // currentdeviceIndex was just reset to 0, so LNBonoff mirrors the first listed
                // device. With no devices it keeps its previous value.
                if(lnbList.Count > 0)
                { 
                    LNBListItem lItem = (LNBListItem) lnbList[currentdeviceIndex];

                    if(lItem.lnbONOFF == true) this.LNBonoff = 1;
                    else this.LNBonoff = 0;
                }
            }
        }

        /// <summary>
        /// Walks the LNBPower subkeys and opens for writing the one whose name equals p.deviceId.
        /// It stores LNBONOFF as 1 when p.lnbONOFF is true and 0 otherwise. When no subkey matches,
        /// nothing is written.
        /// </summary>
        public void saveStatus(LNBListItem p)
        {
            using(RegistryKey rkTop = 
                  Registry.LocalMachine.OpenSubKey(this.regKeyName_LNB) )
            {
                foreach(string strSubKey in rkTop.GetSubKeyNames())
                {
                    if(strSubKey.Equals(p.deviceId))
                    {
                        using(RegistryKey tmpKey = 
                              Registry.LocalMachine.OpenSubKey(
                              this.regKeyName_LNB + @"\" + strSubKey, true))
                        {
                            // A subkey that cannot be opened is passed over without writing.
                            if(tmpKey != null)
                            { 
                                if(p.lnbONOFF == true)
                                    tmpKey.SetValue("LNBONOFF", 1); 
                                else
                                    tmpKey.SetValue("LNBONOFF", 0);
                            }
                       }
                    }
                }
           } 
       }

        /// <summary>
        /// Counts listed, that is enabled, switch devices rather than tuner devices.
        /// </summary>
        public int TotalDeviceNumber
        {
            get
            {
                return this.lnbList.Count;
            }
        }

        /// <summary>
        /// Does nothing when lnbList is empty or the cursor is out of range. Saving comes after
        /// LNBSwitch, so the registry receives the state that LNBSwitch leaves.
        /// </summary>
        public void TurnONOff_LNB()
        {
            if(lnbList.Count > 0 && lnbList.Count > currentdeviceIndex )
            {
                LNBListItem lItem = (LNBListItem) lnbList[currentdeviceIndex];
                lItem.LNBSwitch();
                saveStatus(lItem);
            } 
        }

        /// <summary>
        /// Adding Count before the modulo keeps the result non-negative: with 3 devices and index
        /// 0, (0 - 1 + 3) % 3 = 2, so the cursor wraps to the last entry.
        /// </summary>
        public void ShowPWPreviousDevice()
        {
            if(lnbList.Count > 0)
               this.currentdeviceIndex =
              (this.currentdeviceIndex - 1 +  lnbList.Count) % lnbList.Count ;
            else 
               this.currentdeviceIndex = 0; 
        }

        /// <summary>
        /// Wraps forward: with 3 devices, index 2 gives (2 + 1) % 3 = 0.
        /// </summary>
        public void ShowPWNextDevice()
        {
            if(lnbList.Count > 0)
               this.currentdeviceIndex = 
                       (this.currentdeviceIndex + 1) % lnbList.Count;
            else 
               this.currentdeviceIndex = 0; 
        }

        /// <summary>
        /// Gives the current entry's GetONOFF_Status text, or an empty string when the cursor has
        /// no valid entry.
        /// </summary>
        public string SwtichName
        {
            get
            {
                if(lnbList.Count > 0 && (lnbList.Count > currentdeviceIndex) )
                {
                    LNBListItem lItem = (LNBListItem) lnbList[currentdeviceIndex];
                    return lItem.GetONOFF_Status();
                }
                else {
                     return "";
                }
            }
        }
        /// <summary>
        /// Reads the tuner-side fields, not the switch cursor. The number shown is one-based, so
        /// currentDeviceID 0 gives the Device text, a space and 1.
        /// </summary>
        public string DeviceNumber
        {
            get {
                    if(totalDeviceNum == 0) return Resources.NoDevice;

                    return (Resources.Device + " " + 
                           (currentDeviceID+1).ToString());
            }
        }

        public string SelectedTitle
        {
            get
            {
                if (this.selectedMail == null)
                    return string.Empty;

                return this.selectedMail.Title;
            }
        }
        public string SelectedBody
        {
            get
            {
                if (this.selectedMail == null)
                    return string.Empty;

                return this.selectedMail.Body;
            }
        }
        /// <summary>
        /// Falls back to the NoDevice resource when lnbList has no entry at the cursor.
        /// </summary>
        public string CurDeviceName
        {
            get
            {
                if(lnbList.Count > 0 && (lnbList.Count > currentdeviceIndex) )
                {
                    LNBListItem lItem = 
                        (LNBListItem)lnbList[currentdeviceIndex];

                    return lItem.deviceName; 
                }
                else 
                    return Resources.NoDevice;
            }
        }

        /// <summary>
        /// Changes only the in-memory flag that GetLnbStatus reads; nothing is written to the
        /// registry. Example: 1 gives (1 + 1) % 2 = 0.
        /// </summary>
        public void SwitchLNB()
        {
            this.LNBonoff = (this.LNBonoff + 1) % 2; 
        }
        public string GetLnbStatus
        {
            get{
                  if(LNBonoff == 1) return Resources.LNBON;
                  else return Resources.LNBOFF;
               }
        }

        /// <summary>
        /// True when mailList has no entries. SelectMail fires its change notice when the selection
        /// is cleared.
        /// </summary>
        public bool MailEmpty
        {
            get
            {
                return (this.mailList.Count <= 0);
            }
        }
        /// <summary>
        /// Returns the live list, so changes made by function1_action and DeleteMail show through
        /// without a new reference.
        /// </summary>
        public ArrayListDataSet MailList
        {
            get
            {
                return this.mailList;
            }
        }

        /// <summary>
        /// Fixed resource text for page labels; these getters hold no state.
        /// </summary>
        public string MainTitleLabel
        {
            get{ return Resources.MainTitle;}
        }

        public string TitleLabel
        {
            get{ return Resources.Title;}
        }

        public string PowerSetting
        {
            get{ return Resources.Power_setting;}
        }

        public string PowerSettingTitle
        {
            get{ return Resources.Power_title;}
        }

        public string DateLabel
        {
            get{ return Resources.Date;}
        }

        public string DeleteLabel
        {
            get{ return Resources.Delete;}
        }

        public string CancelLabel
        {
            get{ return Resources.Cancel;}
        }

        public string NoMailMessage
        {
            get{ return Resources.NoMailMessage;}
        }

        public string Function1_Title_Label
        {
            get{ return Resources.Function1_Title;}
        }

        public string Function2_Title_Label
        {
            get{ return Resources.Function2_Title;}
        }

        public string FunctionPower_Title_Label
        {
            get{ return Resources.FunctionPower_Title;}
        }

        public string Function2_1_Title_Label
        {
            get{ return Resources.Function2_1_Title;}
        }

        public string Function2_2_Title_Label
        {
            get{ return Resources.Function2_2_Title;}
        }

        public string Function2_3_Title_Label
        {
            get{ return Resources.Function2_3_Title;}
        }

        public string Function2_4_Title_Label
        {
            get{ return Resources.Function2_4_Title;}
        }
        /// <summary>
        /// Flag 0 picks the first title. Any other value, including 1 and a not yet loaded 255,
        /// picks the second. The next two labels follow the same rule.
        /// </summary>
        public string Function2_1_Action_Label
        {
            get{
                 if(function2_1_flag == 0)
                     return Resources.Function2_1_1_Title;
                 else
                     return Resources.Function2_1_2_Title;
                    
               }
        }

        public string Function2_2_Action_Label
        {
            get{
                 if(function2_2_flag == 0)
                     return Resources.Function2_2_1_Title;
                 else
                     return Resources.Function2_2_2_Title;
                    
               }
        }

        public string Function2_3_Action_Label
        {
            get{
                 if(function2_3_flag == 0)
                     return Resources.Function2_3_1_Title;
                 else
                     return Resources.Function2_3_2_Title;
                    
               }
        }
        /// <summary>
        /// Shows the stored count-down value as a plain number rather than a resource title, so 40
        /// gives "40".
        /// </summary>
        public string Function2_4_Action_Label
        {
            get{

                   return function2_4_flag.ToString();
               }
        }
        /// <summary>
        /// LoadSetting runs first so that the function2 labels reflect the registry, not the 255
        /// start values, when the menu page reads them. The page receives this object under the key
        /// "SettingApplication". Without a session only the settings are loaded.
        /// </summary>
        public void StartSettingClient()
        {
            this.LoadSetting();
       
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht["SettingApplication"] = this;

            if (this.session != null)
            { 
                this.session.GoToPage("resx://BrimeTro/BrimeTro.Resources/Menu", ht);
            }
        }

        public void donothing()
        {}

        /// <summary>
        /// Returns early without a session or environment, because the confirmation dialog needs
        /// MediaCenterEnvironment.
        /// </summary>
        public void DeleteMail()
        {
            if(this.session == null || this.MediaCenterEnvironment == null)
                return;
            
            //delete the mail
            // Shows a modal OK/Cancel dialog with a 10000 timeout argument. The callback ignores
            // the choice, and only the returned result decides whether deletion goes ahead.
            DialogResult dialogResult =
                MediaCenterEnvironment.Dialog(
                Resources.DialogMessage, Resources.DialogCaption,
                new object[] {DialogButtons.Ok, DialogButtons.Cancel},
                10000, true,
                null, delegate(DialogResult choice)
                {
                    return;
                } );


            // Any result other than Ok leaves both the list and the registry untouched.
            if(DialogResult.Ok != dialogResult)
                return;
            
            // The selected entry must still be in mailList; otherwise nothing is written or
            // removed.
            if (this.selectedMail != null && this.mailList.Contains(this.selectedMail))
            {

                try
                {
                    // The registry write comes before the list changes, so if it throws one of the
                    // caught exceptions the entry stays listed and selected. The write opens or
                    // creates the Information key and then the subkey named by BcasStr.
                    using(RegistryKey key = 
                          Registry.LocalMachine.CreateSubKey(this.regKeyName))
                    {
                        if (key == null)
                            return;
                    
                        using(RegistryKey subKey = 
                              key.CreateSubKey(this.selectedMail.BcasStr))
                        {
                            if (subKey == null)
                                return;
                    
                            // Stores an empty byte array under the value named MailStr instead of
                            // deleting that value.
                            subKey.SetValue(this.selectedMail.MailStr, new byte[] {});
                        }
                    }

                    // Removal happens only after the registry write has succeeded.
                    this.mailList.Remove(this.selectedMail);
                    // Moves the selection to the first remaining entry, or to null when none is
                    // left, which also makes SelectMail fire MailEmpty.
                    this.SelectMail(this.mailList.Count > 0 ? 
                                    (MailItem) this.mailList[0] : null);
                    // Fired after removal so that bound lists read the shortened collection again.
                    this.FirePropertyChanged("MailList");
                }

                catch (System.Security.SecurityException)
                {}
                catch (ArgumentException)
                {}
                catch (IOException)
                {}
            }
        }

        /// <summary>
        /// Toggles between 0 and 1; any value other than 0, including 255, becomes 0.
        /// </summary>
        public void function2_1_action()
        {
            if(this.function2_1_flag == 0)
               this.function2_1_flag = 1;
            else
               this.function2_1_flag = 0;

            // Opened for writing and created when missing, then closed right after the single
            // value is set.
            RegistryKey writekey =  Registry.CurrentUser.OpenSubKey(
                                    this.regKeyName_Function2, true);

            if(writekey == null)
                writekey = Registry.CurrentUser.CreateSubKey(
			               this.regKeyName_Function2);
 
            writekey.SetValue("Auto_Hibernate_Sleep", this.function2_1_flag);
            writekey.Close();

            
        }
        /// <summary>
        /// Same toggle as function2_1_action, stored under Hibernate_Sleep.
        /// </summary>
        public void function2_2_action()
        {
            if(this.function2_2_flag == 0)
               this.function2_2_flag = 1;
            else
               this.function2_2_flag = 0;

            RegistryKey writekey =  Registry.CurrentUser.OpenSubKey(
                                    this.regKeyName_Function2, true);

            if(writekey == null)
                writekey = Registry.CurrentUser.CreateSubKey(
			               this.regKeyName_Function2);
 
            writekey.SetValue("Hibernate_Sleep", this.function2_2_flag);
            writekey.Close();


        }
        /// <summary>
        /// Same toggle, stored under KeyHook.
        /// </summary>
        public void function2_3_action()
        {
            if(this.function2_3_flag == 0)
               this.function2_3_flag = 1;
            else
               this.function2_3_flag = 0;

            RegistryKey writekey =  Registry.CurrentUser.OpenSubKey(
                                    this.regKeyName_Function2, true);

            if(writekey == null)
                writekey = Registry.CurrentUser.CreateSubKey(
			               this.regKeyName_Function2);
 
            writekey.SetValue("KeyHook", this.function2_3_flag);
            writekey.Close();

        }
        /// <summary>
        /// Steps by 20 and wraps when it reaches 80: 0, 20, 40, 60, then 60 + 20 = 80 becomes 0.
        /// </summary>
        public void function2_4_action()
        {

               this.function2_4_flag = this.function2_4_flag+20;
               if(this.function2_4_flag == 80)
                  this.function2_4_flag = 0;

            RegistryKey writekey =  Registry.CurrentUser.OpenSubKey(
                                    this.regKeyName_Function2, true);

            if(writekey == null)
                writekey = Registry.CurrentUser.CreateSubKey(
			               this.regKeyName_Function2);
 
            writekey.SetValue("Count_Down_Sec", this.function2_4_flag);
            // Count_Down is set to 1 on every step, alongside Count_Down_Sec.
            writekey.SetValue("Count_Down", 1);
            writekey.Close();
        }

        /// <summary>
        /// Title and body changes are announced on every call. MailEmpty is announced only when the
        /// selection is cleared, which is how the empty state reaches the UI after the last
        /// deletion.
        /// </summary>
        internal void SelectMail(MailItem mail)
        {
            this.selectedMail = mail;
            this.FirePropertyChanged("SelectedTitle");
            this.FirePropertyChanged("SelectedBody");
            
            if (mail == null)
                this.FirePropertyChanged("MailEmpty");
        }

        // CBC mode byte[0-15] is 'iv'
        private static byte[] Decrypt(byte[] srcBuffer)
        {
            const int blockSize = 16;
            if (srcBuffer == null || srcBuffer.Length < blockSize)
            {
                return null;
            }

            MemoryStream inputStream = null;
            MemoryStream outStream = null;
            CryptoStream cryptoStream = null;
            byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                         };
            try
            {
                byte[] iv = new byte[blockSize];
                Array.Copy(srcBuffer, iv, blockSize);

                int encDataSize = srcBuffer.Length - blockSize;
                byte[] encBuffer = new byte[encDataSize];
                Array.Copy(srcBuffer, blockSize, encBuffer, 0, encBuffer.Length);
                inputStream = new MemoryStream(encBuffer);

                outStream = new MemoryStream();

                Rijndael rijndael = Rijndael.Create();
                cryptoStream = new CryptoStream(inputStream,
                               rijndael.CreateDecryptor(key, iv),
                               CryptoStreamMode.Read);

                byte[] buffer = new byte[1024];
                while (true)
                {
                    int readSize = cryptoStream.Read(buffer, 0, buffer.Length);
                    if (readSize == 0) break;
                    outStream.Write(buffer, 0, readSize);
                }
                return outStream.ToArray();
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            finally
            {
                if (cryptoStream != null)
                    cryptoStream.Close();
                if (inputStream != null)
                    inputStream.Close();
                if (outStream != null)
                    outStream.Close();
            }
        }
 
        /// <summary>
        /// Counts the devices again first, so the wrap uses the current total. Adding the total
        /// before the modulo keeps the unsigned value from going below zero: with 3 devices and ID
        /// 0, (0 + 3 - 1) % 3 = 2. With no devices the ID is unchanged. The list is then rebuilt
        /// for the new ID.
        /// </summary>
        public void showPrev()
        {
            totalDeviceNum = countDeviceNum();
             
            if(totalDeviceNum > 0)
                currentDeviceID = (currentDeviceID + totalDeviceNum - 1) % totalDeviceNum;

            function1_action();
        }

        /// <summary>
        /// Forward wrap: with 3 devices, ID 2 gives (2 + 1) % 3 = 0, and then function1_action
        /// rebuilds the list.
        /// </summary>
        public void showNext()
        {
            totalDeviceNum = countDeviceNum();
              
            if(totalDeviceNum > 0)
                currentDeviceID = (currentDeviceID + 1) % totalDeviceNum;

            function1_action();
        }

        /// <summary>
        /// Creates the key when missing. Only values that exist are read, so a missing name keeps
        /// the flag's current value, which is 255 on the first call. Only IOException is caught
        /// here.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                RegistryKey writekey =  Registry.CurrentUser.OpenSubKey(
                                        this.regKeyName_Function2, true);

                if(writekey == null)
                    writekey = Registry.CurrentUser.CreateSubKey(
			                   this.regKeyName_Function2);

                foreach(string sName in writekey.GetValueNames())                
                {

                    if(sName == "Auto_Hibernate_Sleep")  
                        this.function2_1_flag = 
                            (int) writekey.GetValue("Auto_Hibernate_Sleep");

                    if(sName == "Hibernate_Sleep")
                        this.function2_2_flag = 
                            (int) writekey.GetValue("Hibernate_Sleep");

                    if(sName == "KeyHook")
                        this.function2_3_flag = 
                            (int) writekey.GetValue("KeyHook");

                    if(sName == "Count_Down_Sec")
                        this.function2_4_flag = 
                            (int) writekey.GetValue("Count_Down_Sec");

                }

                // Any flag still 255 after the loop is written as 0 and set to 0, so the registry
                // holds the defaults from then on.
                if(this.function2_1_flag == 255)
                {
                     writekey.SetValue("Auto_Hibernate_Sleep", 0);
                     this.function2_1_flag = 0;
                }

                if(this.function2_2_flag == 255)
                {
                     writekey.SetValue("Hibernate_Sleep", 0);
                      this.function2_2_flag = 0;
                }

                if(this.function2_3_flag == 255)
                {
                    writekey.SetValue("KeyHook", 0);
                    this.function2_3_flag = 0;
                }

                if(this.function2_4_flag == 255)
                {
                    writekey.SetValue("Count_Down_Sec", 0);
                    // Defaulting Count_Down_Sec also writes Count_Down as 1, the same pair that
                    // function2_4_action stores.
                    writekey.SetValue("Count_Down", 1);
                    this.function2_4_flag = 0;
                }

                writekey.Close();
            }
            catch(IOException )
            {

            }

        }

        /// <summary>
        /// Opens the device subkey and returns true at the first value whose name contains "Tuner"
        /// and whose content, read as a string, is not equal to the empty string. Returns false
        /// when no such value exists.
        /// </summary>
        private bool chkdeviceOpen(string devSubKey)
        {
            string strdev;       

            using(RegistryKey cdo = 
                  Registry.LocalMachine.OpenSubKey(
                  this.regKeyName + "\\" + devSubKey))
            {
                foreach (string sName in cdo.GetValueNames())
                {
                    if(sName.Contains("Tuner"))
                    {
                        strdev = cdo.GetValue(sName) as string; 
                        if(strdev != "")
                        {
                            return true;
                        }
                    }
                }
            }

           return false;
        }

        /// <summary>
        /// Counts Information subkeys that chkdeviceOpen accepts, by the same test and in the same
        /// order that function1_action uses to find currentDeviceID, so both agree on positions.
        /// Returns 0 when the key is absent.
        /// </summary>
        private uint countDeviceNum()
        {
            uint num = 0;

            using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(this.regKeyName))
            {
                if(rk == null)
                {
                    return 0;
                }

                foreach(string strSubKey in rk.GetSubKeyNames())
                {
                   if(strSubKey != null && chkdeviceOpen(strSubKey))
                   {
                        num++;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Rebuilds mailList for one device, the currentDeviceID-th subkey accepted by
        /// chkdeviceOpen. Its setting subkey supplies four terrestrial and four satellite
        /// sensitivity points. Each other value whose string holds a line with a known frequency
        /// becomes one MailItem. Nothing happens without a session, and the list is cleared before
        /// reading, so entries from earlier calls do not remain.
        /// </summary>
        public void function1_action()
        {
            int[] terrestrialPoints = new int[4];
            int[] satellitePoints = new int[4];
            // These start at -1 so that the first parsed point goes to index 0. They are declared
            // outside the subkey loop, but only one subkey per call passes the ordinal check, so
            // each set is parsed once.
            int terrestrialCount = -1;
            int satelliteCount = -1;
            int realDevIndex = 0;

            if (this.session != null)
            {
                this.mailList.Clear();
                try
                {
                    realDevIndex = 0;
                    // Counted before rkTop is opened: under Mono, countDeviceNum closing its key
                    // of the same path would close rkTop too.
                    uint deviceNum = countDeviceNum();
                
                    using( RegistryKey rkTop = 
                          Microsoft.Win32.Registry.LocalMachine.OpenSubKey(this.regKeyName))
                    {

                        // Leaves the list empty when the Information key is absent.
                        if (rkTop == null)
                            return;

                        // On alternate calls, when the fresh count differs from totalDeviceNum,
                        // the cursor goes back to the first device and the cache is updated.
                        // Example: the first call flips false to true and checks, and the next
                        // flips back to false and skips the check.
                        needtoReadTotal = (!needtoReadTotal);

                        if(needtoReadTotal == true)
                        { 
                            if(deviceNum != totalDeviceNum)
                            {
                                currentDeviceID = 0;
                                totalDeviceNum = deviceNum;
                            }
                        }

                        foreach(string strSubKey in rkTop.GetSubKeyNames())
                        {
                            if(strSubKey != null && chkdeviceOpen(strSubKey))
                            {
                                // Subkeys before the target ordinal are skipped but still counted.
                                // Once the target is passed, realDevIndex is past currentDeviceID,
                                // so every later subkey is skipped too.
                                if(realDevIndex != currentDeviceID)
                                {
                                   realDevIndex++;
                                   continue;        
                                }
 
                                realDevIndex++;

                                using(RegistryKey tmpKey = 
                                      Registry.LocalMachine.OpenSubKey(
                                      this.regKeyName + @"\" + strSubKey))
                                 {
                                    // The setting subkey of the device supplies the
                                    // comma-separated sensitivity points for both signal types.
                                    using(RegistryKey settingKey = 
                                          Registry.LocalMachine.OpenSubKey(
                                          this.regKeyName + @"\" +
                                          strSubKey + @"\setting"))
                                   { 
                                    string sep = ",";
                                    string scope;
                    
                                    // Reset so that fewer than four comma-separated values leave
                                    // the missing points at 0.
                                    terrestrialPoints[0] = 0;
                                    terrestrialPoints[1] = 0;
                                    terrestrialPoints[2] = 0;
                                    terrestrialPoints[3] = 0;
                                    scope = settingKey.GetValue("SensitivitySetting_T") as string;

                                    foreach (string s in scope.Split(sep.ToCharArray()))
                                    {
                                        if(terrestrialCount < 3)
                                        {
                                            terrestrialCount++;
                                            double d = System.Convert.ToDouble(s);
                                            terrestrialPoints[terrestrialCount] = 
                                               System.Convert.ToInt32(d * 10);
                                        }
                                    }

                                    satellitePoints[0] = 0;
                                    satellitePoints[1] = 0;
                                    satellitePoints[2] = 0;
                                    satellitePoints[3] = 0;
                                    scope = settingKey.GetValue("SensitivitySetting_S") as string;

                                    foreach (string s in scope.Split(sep.ToCharArray()))
                                    {
                                        if(satelliteCount < 3)
                                        {
                                            satelliteCount++;
                                            double d = System.Convert.ToDouble(s);
                                            satellitePoints[satelliteCount] = 
                                                    System.Convert.ToInt32(d * 10);
                                        }
                                    }
                                  }

                                // Counts listed entries only, so tuner labels run 1, 2, 3 without
                                // gaps.
                                int index = 0;
                                foreach (string sName in tmpKey.GetValueNames())
                                {
                                    long ticks = 0;

                                    byte[] cipherBuf = 
                                        tmpKey.GetValue(sName,null) as byte[];

                                    // A value that is not a string reads as empty and is not listed.
                                    string cipherStr =
                                        tmpKey.GetValue(sName) as string ?? "";


                           
                                    // The name "setting" is passed over; every other value of the
                                    // device key is treated as a signal line.
                                    if (!sName.Equals("setting"))
                                    {
                                        string strLevel="";
                                        string strChannel="";
                                        string strRealIndex="";
                                        int LevelNum = 0;
                                        int indexStart=0;
                                        int indexEnd=0;
                                        int indexLen=0;
                                        string indexStr="";
                                        double ftmpnum=0;
                                        int parseStatus=0;
                                        int channelFreq=0;
                                        int channelIndex=0;

                                        // Parallel tables: a frequency that exactly equals one
                                        // entry picks the name at the same position. The first
                                        // pair serves ISDB-S lines, and channelFreqJP with
                                        // CATV_channelName serves ISDB-T lines.
                                        int[] BS_channelFreq = {11727480, 11765840, 11804200, 11842560,
                                            11880920, 11919280, 11957640, 11996000, 
                                            12034360, 12072720, 12111080, 12149440,
                                            12291000, 12331000, 12371000, 12411000,
                                            12451000, 12491000, 12531000, 12571000,
                                            12611000, 12651000, 12691000, 12731000 };

                                        string[] BS_channelName ={ "BS-1", "BS-3", "BS-5", "BS-7", 
                                            "BS-9", "BS-11", "BS-13", "BS-15", 
                                            "BS-17", "BS-19", "BS-21", "BS-23",
                                            "CS-ND2", "CS-ND4", "CS-ND6", "CS-ND8", 
                                            "CS-ND10", "CS-ND12", "CS-ND14", "CS-ND16", 
                                            "CS-ND18", "CS-ND20", "CS-ND22", 
                                            "CS-ND24"};
                                        
                                        int[] channelFreqJP = { 93142, 99142, 105142, 111142,
                                          117142, 123142, 129142, 135142, 141142,
                                          147142, 153142, 159142, 167142, 173142,
                                          179142, 185142, 191142, 195142, 201142,
                                          207142, 213142, 219142, 225142, 231142,
                                          237142, 243142, 249142, 255142, 261142,
                                          267142, 273142, 279142, 285142, 291142,
                                          297142, 303142, 309142, 315142, 321142,
                                          327142, 333142, 339142, 345142, 351142,
                                          357142, 363142, 369142, 375142, 381142,
                                          387142, 393142, 399142, 405142, 411142,
                                          417142, 423142, 429142, 435142, 441142,
                                          447142, 453142, 459142, 465142, 
                                          473142, 479142, 
                                          485142, 491142, 497142, 503142, 
                                          509142, 515142, 521142, 527142, 
                                          533142, 539142, 545142, 551142, 
                                          557142, 563142, 569142, 575142, 
                                          581142, 587142, 593142, 599142, 
                                          605142, 611142, 617142, 623142, 
                                          629142, 635142, 641142, 647142, 
                                          653142, 659142, 665142, 671142, 
                                          677142, 683142, 689142, 695142, 
                                          701142, 707142, 713142, 719142, 
                                          725142, 731142, 737142, 743142, 
                                          749142, 755142, 761142, 767142, 
                                          773142, 779142, 785142, 791142, 
                                          797142, 803142 };

                                        string[] CATV_channelName ={"CATV 1", "CATV 2", "CATV 3", "CATV C13", 
                                          "CATV C14", "CATV C15", "CATV C16", "CATV C17", 
                                          "CATV C18", "CATV C19", "CATV C20", "CATV C21", 
                                          "CATV C22","CATV 4", "CATV 5", "CATV 6", 
                                          "CATV 7", "CATV 8", "CATV 9", "CATV 10", 
                                          "CATV 11", "CATV 12", "CATV C23", "CATV C24", 
                                          "CATV C25", "CATV C26", "CATV C27", "CATV C28", 
                                          "CATV C29", "CATV C30", "CATV C31", "CATV C32", 
                                          "CATV C33", "CATV C34", "CATV C35", "CATV C36", 
                                          "CATV C37", "CATV C38", "CATV C39", "CATV C40", 
                                          "CATV C41", "CATV C42", "CATV C43", "CATV C44", 
                                          "CATV C45", "CATV C46", "CATV C47", "CATV C48", 
                                          "CATV C49", "CATV C50", "CATV C51", "CATV C52", 
                                          "CATV C53", "CATV C54", "CATV C55", "CATV C56", 
                                          "CATV C57", "CATV C58", "CATV C59", "CATV C60", 
                                          "CATV C61", "CATV C62", "CATV C63", "UHF 13", 
                                          "UHF 14", "UHF 15", "UHF 16", "UHF 17", 
                                          "UHF 18", "UHF 19", "UHF 20", "UHF 21", 
                                          "UHF 22", "UHF 23", "UHF 24", "UHF 25", 
                                          "UHF 26", "UHF 27", "UHF 28", "UHF 29", 
                                          "UHF 30", "UHF 31", "UHF 32", "UHF 33", 
                                          "UHF 34", "UHF 35", "UHF 36", "UHF 37", 
                                          "UHF 38", "UHF 39", "UHF 40", "UHF 41", 
                                          "UHF 42", "UHF 43", "UHF 44", "UHF 45", 
                                          "UHF 46", "UHF 47", "UHF 48", "UHF 49", 
                                          "UHF 50", "UHF 51", "UHF 52", "UHF 53", 
                                          "UHF 54", "UHF 55", "UHF 56", "UHF 57", 
                                          "UHF 58", "UHF 59", "UHF 60", "UHF 61", 
                                          "UHF 62", "UHF 63", "UHF 64", "UHF 65", 
                                          "UHF 66", "UHF 67", "UHF 68"};

                                        // An empty line skips parsing, leaving LevelNum and
                                        // channelFreq at 0 and strLevel empty.
                                        if(cipherStr.Length > 0 )
                                        {
                                            indexStart = cipherStr.IndexOf("CN=");
                                            indexEnd   = cipherStr.IndexOf("BER");
                                            // -1 until both markers are found, so a missing CN
                                            // part gives level 0.
                                            indexLen = -1;

                                            // Requires "BER" to come after "CN=", and the length
                                            // is the text between them. Example: "CN=12.5BER" has
                                            // start 0 and end 7, so the length is 7 - 0 - 3 = 4,
                                            // and the text "12.5" gives LevelNum 125 and strLevel
                                            // "12.5".
                                            if(indexStart >= 0 && indexEnd >= 0 && 
                                               indexEnd > indexStart)
                                            {
                                                indexLen = indexEnd-indexStart-3;
                                            }

                                            strLevel = "0";
                                            if(indexLen >= 0)
                                            {
                                                indexStr = 
                                 cipherStr.Substring(indexStart + 3, indexLen);
                                                ftmpnum = System.Convert.ToDouble(indexStr);
                                                LevelNum = System.Convert.ToInt32(ftmpnum * 10);                                                
                                                strLevel = ftmpnum.ToString();
                                            }
                                            else
                                            {
                                                LevelNum = 0;
                                            }

                                            indexStart = cipherStr.IndexOf("Frequency=");
                                            indexEnd   = cipherStr.IndexOf("CN=");
                                            indexLen = -1;

                                            // Takes the text after "Frequency=" up to one
                                            // character before "CN=", which drops the separator.
                                            // Example: "Frequency=12345,CN=" has start 0 and end
                                            // 16, so the length is 16 - 0 - 11 = 5 and
                                            // Substring(10, 5) gives "12345".
                                            if(indexStart >= 0 && indexEnd >= 0 &&
                                               indexEnd > indexStart)
                                            { 
                                                  indexLen = indexEnd-indexStart-11;
                                            }

                                            if(indexLen >= 0)
                                            { 
                                                indexStr = 
                                   cipherStr.Substring(indexStart + 10, indexLen);
                                                channelFreq = 
                                   System.Convert.ToInt32(indexStr);
                                            }else
                                            {
                                                channelFreq = 0;
                                            }
                                        }

                                         // ISDB-S is tested first, so a line containing both
                                         // markers is handled as satellite. The level in tenths
                                         // maps piecewise onto 0 to 55: up to point 1 onto 0 to
                                         // 24, up to point 2 onto 24 to 38, below point 3 onto 38
                                         // to 55, and 55 at or above point 3. Integer division
                                         // truncates. Example with points 50, 100, 150, 200 and
                                         // LevelNum 125: (125 - 100) * 14 / (150 - 100) = 7, plus
                                         // 24 gives 31.
                                         if(cipherStr.Contains("ISDB-S"))
                                         { 

                                            if(LevelNum <= satellitePoints[1])
                                            {
                                                  LevelNum = (LevelNum - satellitePoints[0])*24;
                                                  LevelNum = LevelNum/(satellitePoints[1]-satellitePoints[0]);
                                            }
                                            else if(LevelNum <= satellitePoints[2])
                                            { 
                                                  LevelNum = (LevelNum - satellitePoints[1])*14;
                                                  LevelNum = LevelNum/(satellitePoints[2]-satellitePoints[1]);
                                                  LevelNum = LevelNum + 24;
                                            }
                                            else if(LevelNum < satellitePoints[3])
                                            {
                                                  LevelNum = (LevelNum - satellitePoints[2])*17;
                                                  LevelNum = LevelNum/(satellitePoints[3]-satellitePoints[2]);
                                                  LevelNum = LevelNum  + 38;
                                            }
                                            else 
                                            {
                                                LevelNum = 55;
                                            }

                                            // A frequency missing from the table leaves
                                            // parseStatus at 0, so the line is not listed.
                                            channelIndex = 0;
                                            foreach (int eachFreq in BS_channelFreq)
                                            {
                                              if(eachFreq == channelFreq)
                                              {
                                                 parseStatus = 1;
                                                 strChannel = BS_channelName[channelIndex] ;   
                                                 break;
                                              }
                                              channelIndex++;
                                            }

                                            // The program number is everything after "PGNUMBER="
                                            // to the end of the line, appended to the channel
                                            // name, so "PGNUMBER=101" adds " CH 101". When the
                                            // marker is missing, the name stands alone.
                                            indexStart = cipherStr.IndexOf("PGNUMBER=");
                                            indexLen = cipherStr.Length - (indexStart + 9);

                                            if(indexStart >= 0)
                                            { 
                                                indexStr = 
                                   cipherStr.Substring(indexStart + 9, indexLen);
                                                strChannel = strChannel + " CH "+indexStr;
                                            }
                                          }
                                        else if(cipherStr.Contains("ISDB-T"))
                                        {
                                            // Same piecewise mapping onto 0 to 55, using the
                                            // terrestrial points instead.
                                            if(LevelNum <= terrestrialPoints[1])
                                            {
                                                  LevelNum = (LevelNum - terrestrialPoints[0])*24;
                                                  LevelNum = LevelNum/(terrestrialPoints[1]-terrestrialPoints[0]);
                                            }
                                            else if(LevelNum <= terrestrialPoints[2])
                                            { 
                                                  LevelNum = (LevelNum - terrestrialPoints[1])*14;
                                                  LevelNum = LevelNum/(terrestrialPoints[2]-terrestrialPoints[1]);
                                                  LevelNum = LevelNum + 24;
                                            }
                                            else if(LevelNum < terrestrialPoints[3])
                                            {
                                                  LevelNum = (LevelNum - terrestrialPoints[2])*17;
                                                  LevelNum = LevelNum/(terrestrialPoints[3]-terrestrialPoints[2]);
                                                  LevelNum = LevelNum  + 38;
                                            }
                                            else 
                                            {
                                                LevelNum = 55;
                                            }


                                            channelIndex = 0;
                                            foreach (int eachFreq in channelFreqJP)
                                            {
                                              if(eachFreq == channelFreq)
                                              {
                                                 parseStatus = 1;
                                                 strChannel = CATV_channelName[channelIndex];   
                                                 break;
                                              }
                                              channelIndex++;
                                            }

                                            // The "not found" text does not set parseStatus, so
                                            // such lines are still left out of the list.
                                            if(strChannel.Equals(""))
                                              strChannel = "not found";
                                        }

                                        
                                        // Only lines with a matched frequency are listed. ticks
                                        // stays 0 for every entry, and the value name serves as
                                        // both identifiers. The device label joins the Device text
                                        // and the zero-based currentDeviceID with no space, unlike
                                        // DeviceNumber.
                                        if (cipherStr.Length != 0 && parseStatus == 1)
                                        {
                                            index++;
                                            strRealIndex = Resources.Tuner + " " + index.ToString();
                                            this.mailList.Add(
                                                new MailItem(this, sName, sName,
                                                ticks, strChannel,LevelNum,strLevel,
                                                strRealIndex, 
                                                Resources.Device + this.currentDeviceID
                                                ));
                                              
                                        }

                                        if(cipherBuf != null)
                                        { 
                                             System.Diagnostics.Trace.WriteLine("null != cipherBuf");
                                        }
                                        else
                                        {
                                            System.Diagnostics.Trace.WriteLine("null == cipherBuf");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                }
                catch (System.IO.IOException )
                { 
                }
            }
        }

        private bool ParseMail(byte[] byteBuf, ref long ticks, ref string mailBody)
        {
            try
            {
                if (byteBuf == null || byteBuf.Length == 0)
                {
                    return false;
                }

                char[] charBuf = new char[byteBuf.Length / 2];
                for (int i = 0; i < charBuf.Length; i++)
                {
                    charBuf[i] = (char)((byteBuf[2 * i + 1] << 8) | (byteBuf[2 * i]));
                }
                string strInfo = new string(charBuf);

                XmlDocument docXml = new XmlDocument();
                docXml.LoadXml(strInfo);

                XmlNode nodeMail = docXml.SelectSingleNode("/mail");
                if (null != nodeMail)
                {
                    XmlElement dateElement = nodeMail["date"];
                    if (null == dateElement)
                    {
                        return false;
                    }
                    string strTime = dateElement.InnerText;
                    ticks = Int64.Parse(strTime, CultureInfo.InvariantCulture);

                    XmlElement bodyElement = nodeMail["body"];
                    if (null == bodyElement)
                    {
                        return false;
                    }
                    string strBody = bodyElement.InnerText;
                
                    mailBody = DecodeJIS8(strBody);
                    if (string.IsNullOrEmpty(mailBody))
                        return false;

                    return true;
                }
            }
            catch (System.ArgumentException )
            {   
            }
            catch (System.FormatException )
            { 
            }
            catch (System.Xml.XmlException )
            { 
            }

            return false;
        }

        private string DecodeJIS8(string inputStr)
        {
            List<byte> byteBuf = new List<byte>();

            for (int i = 0; i + 1 < inputStr.Length; i += 2)
            {
                string s = inputStr.Substring(i, 2);
                byte val = 0;

                if (byte.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val))
                {
                    if (val != 0)
                        byteBuf.Add(val);
                    else
                        break;
                }
                else
                {
                    return string.Empty;
                }
            }

            byte[] buf = byteBuf.ToArray();
            return this.jis8decoder.Decode(buf);
        }
    }
}
