using System;
using System.Collections;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using static OpenNETCF.Windows.Forms.RichInk;
using OpenNETCF.Win32;
using Day = OpenNETCF.Windows.Forms.Day;

namespace DayNotezPPC
{
    public class DayNotezOptions
    {
        #region Options Singleton

        private static DayNotezOptions       s_Options = null;

        public static DayNotezOptions Options
        {
            get
            {
                // Load the Options.
                if (s_Options == null)
                {
                    s_Options = new DayNotezOptions();
                    if (!s_Options.Load())
                        s_Options.Save();
                }
                return (s_Options);
            }
        }

        #endregion

        #region Options Values

        protected bool                      m_IsModified;
        protected bool                      m_DisplayTime;
        protected bool                      m_ShowMinutes;
        protected bool                      m_ShowNewestFirst;
        protected PrivateModeEnum           m_PrivateMode;
        protected Day                       m_FirstDayOfWeek;

        // Default note font
        protected string                    m_DefaultFontFamily;
        protected float                     m_DefaultFontSize;

        // SIP settings
        protected DisplaySipEnum            m_DisplaySip;
        protected bool                      m_SipWasOpened;

        // Current List Mode Settings
        protected bool                      m_CurrentDetailsMode;
        protected int                       m_CurrentFilter;
        protected int                       m_CurrentDateFilter;
        protected int                       m_CurrentCategoryFilter;
        protected bool                      m_CurrentCollapseAllSetting;
        protected IntArray                  m_CurrentCollapseExceptions; // Item IDs that have a collapse state that is the opposite of Collapse All
        protected int                       m_CurrentSelectedNoteId;

        // Current Note and Calendar Mode
        protected int                       m_CurrentViewedNoteId;
        protected int                       m_CurrentViewedNoteOffset;
        protected DateTime                  m_CurrentViewedDate;
        protected DateTime                  m_CurrentCalendarDate;
        protected bool                      m_CurrentNoteToolbarState;
        protected bool                      m_CurrentNoteVoicebarState;

        // Zoom to apply to ALL notes
        protected float                     m_CurrentZoom;

        // Current Note Drawing Settings
        protected int                       m_CurrentPenColor;
        protected int                       m_CurrentPenFillColor;
        protected short                     m_CurrentPenFilled;
        protected int                       m_CurrentPenWeight;

        // Next Db Compact Date/Time
        protected DateTime                  m_NextDbCompact;

        // The DayNotez App Docs Directory
        protected string                    m_AppDocsDirectory;
        protected string                    m_DbFileName;

        // New Note Values
        protected bool                      m_NewNoteUseTodaysDate;
        protected RoundByEnum               m_NewNoteTimeRoundBy;
        protected int                       m_NewNoteTemplateId;

        // Database Password.
        protected string                    m_UserPassword;
        protected string                    m_UserPasswordInDb;

        // List Display Colors
        protected int                       m_ListColorUnselected;
        protected int                       m_ListColorSelected;
        protected int                       m_ListColorFindHighlight;
        protected int                       m_ListColorGroupSeparator;

        // Default Custom Colors.
        protected int[]                     m_ColorPickerCustomColors;

        // Purchase the Upgrade
        protected string                    m_PurchaseLink;

        #endregion

        public enum DisplaySipEnum
        {
            SipAuto,
            SipAutoClose,
            SipAutoMemory,
            SipNever,
        }
        
        public enum PrivateModeEnum
        {
            PrivateModeShow,
            PrivateModeHide,
            PrivateModeMask,
            HidePrivateEntries = PrivateModeHide,
            ShowPrivateEntries = PrivateModeShow,
        }

        public enum RoundByEnum
        {
            None = 0,
            QuarterHour = 15,
            HalfHour = 30,
            Hour = 60,
        }

        public DayNotezOptions()
        {
            SetDefaults();
        }

        #region Options Copy Method

        public DayNotezOptions Copy (DayNotezOptions rhs)
        {
            m_DisplayTime               = rhs.m_DisplayTime;
            m_ShowMinutes               = rhs.m_ShowMinutes;
            m_ShowNewestFirst           = rhs.m_ShowNewestFirst;
            m_PrivateMode               = rhs.m_PrivateMode;
            m_FirstDayOfWeek            = rhs.m_FirstDayOfWeek;

            m_DefaultFontFamily         = rhs.m_DefaultFontFamily;
            m_DefaultFontSize           = rhs.m_DefaultFontSize;

            // SIP settings
            m_DisplaySip                = rhs.m_DisplaySip;
            m_SipWasOpened              = rhs.m_SipWasOpened;

            // Current List Mode Settings
            m_CurrentDetailsMode        = rhs.m_CurrentDetailsMode;
            m_CurrentFilter             = rhs.m_CurrentFilter;
            m_CurrentDateFilter         = rhs.m_CurrentDateFilter;
            m_CurrentCategoryFilter     = rhs.m_CurrentCategoryFilter;
            m_CurrentCollapseAllSetting = rhs.m_CurrentCollapseAllSetting;
            m_CurrentCollapseExceptions = rhs.m_CurrentCollapseExceptions;
            m_CurrentSelectedNoteId     = rhs.m_CurrentSelectedNoteId;

            // Current Note and Calendar Mode
            m_CurrentViewedNoteId       = rhs.m_CurrentViewedNoteId;
            m_CurrentViewedNoteOffset   = rhs.m_CurrentViewedNoteOffset;
            m_CurrentViewedDate         = rhs.m_CurrentViewedDate;
            m_CurrentCalendarDate       = rhs.m_CurrentCalendarDate;
            m_CurrentNoteToolbarState   = rhs.m_CurrentNoteToolbarState;
            m_CurrentNoteVoicebarState  = rhs.m_CurrentNoteVoicebarState;

            // Current Zoom
            m_CurrentZoom               = rhs.m_CurrentZoom;

            // Current Note Drawing Settings
            m_CurrentPenColor           = rhs.m_CurrentPenColor;
            m_CurrentPenFillColor       = rhs.m_CurrentPenFillColor;
            m_CurrentPenFilled          = rhs.m_CurrentPenFilled;
            m_CurrentPenWeight          = rhs.m_CurrentPenWeight;

            m_NextDbCompact             = rhs.m_NextDbCompact;
            m_DbFileName                = rhs.m_DbFileName;
            m_AppDocsDirectory          = rhs.m_AppDocsDirectory;

            // New Note Values
            m_NewNoteUseTodaysDate      = rhs.m_NewNoteUseTodaysDate;
            m_NewNoteTimeRoundBy        = rhs.m_NewNoteTimeRoundBy;
            m_NewNoteTemplateId         = rhs.m_NewNoteTemplateId;

            // List Display Colors
            m_ListColorUnselected       = rhs.m_ListColorUnselected;
            m_ListColorSelected         = rhs.m_ListColorSelected;
            m_ListColorFindHighlight    = rhs.m_ListColorFindHighlight;
            m_ListColorGroupSeparator   = rhs.m_ListColorGroupSeparator;

            // Custom Colors
            m_ColorPickerCustomColors   = rhs.m_ColorPickerCustomColors;

            // Purchase Upgrade
            m_PurchaseLink              = rhs.m_PurchaseLink;

            return (this);
        }

        #endregion

        #region Options Default Values

        public void SetDefaults()
        {
            // this will be true if Options were created by default constructor.
            m_IsModified    = true;

            m_DisplayTime               = true;
            m_ShowMinutes               = true;
            m_ShowNewestFirst           = false;
            m_PrivateMode               = PrivateModeEnum.PrivateModeShow;

            m_DefaultFontFamily         = "Tahoma";
            m_DefaultFontSize           = 8.0f;
            m_FirstDayOfWeek            = Day.Sunday;

            // SIP settings.
            m_DisplaySip                = DisplaySipEnum.SipAutoMemory;
            m_SipWasOpened              = true;
            
            // Current List Mode Settings
            m_CurrentDetailsMode        = false;
            m_CurrentFilter             = FormListMgr.FilterIdNoFilter;
            m_CurrentDateFilter         = 0;
            m_CurrentCategoryFilter     = FormListMgr.CategoryIdAllCategories;
            m_CurrentCollapseAllSetting = false;
            m_CurrentCollapseExceptions = new IntArray();
            m_CurrentSelectedNoteId     = -1;

            // Current Note and Calendar Mode
            m_CurrentViewedNoteId       = -1;
            m_CurrentViewedNoteOffset   = 0;
            m_CurrentViewedDate         = DateTime.Now.Date;
            m_CurrentCalendarDate       = m_CurrentViewedDate;
            m_CurrentNoteToolbarState   = true;
            m_CurrentNoteVoicebarState  = false;

            // Current Zoom
            m_CurrentZoom               = 1.0f;

            // Current Note Drawing Settings.
            m_CurrentPenColor           = (int)RichInkFontColor.Black;
            m_CurrentPenFillColor       = (int)RichInkFontColor.Transparent;
            m_CurrentPenFilled          = 0;
            m_CurrentPenWeight          = (int)RichInkPenWeight.Normal;

            // Save the database compact date-time
            m_NextDbCompact             = DateTime.MinValue;

            m_DbFileName                = DefaultDnDbName;
            m_AppDocsDirectory          = null;
            try
            {
                // If running on device and Options are being created, check the Registry for the
                // file path for the database.
                RegistryKey rkyDayNotez = Registry.LocalMachine.OpenSubKey(DnRegKey);
                if (rkyDayNotez != null)
                {
                    object objPath = rkyDayNotez.GetValue(DataPathRegValue);
                    rkyDayNotez.Close();
                    if (objPath is string)
                    {
                        m_AppDocsDirectory  = Path.GetDirectoryName(objPath as string);
                        m_DbFileName        = Path.GetFileName(objPath as string);
                    }
                }
            }
            catch { }

            if (m_AppDocsDirectory == null)
            {
                m_AppDocsDirectory = GetDefaultAppDocsDir();
            }
            
            // New Note Values
            m_NewNoteUseTodaysDate      = true;
            m_NewNoteTemplateId         = FormListMgr.TemplateIdNoneSelected;
            m_NewNoteTimeRoundBy        = RoundByEnum.None;

            // User Password
            m_UserPassword              = string.Empty;

            // Purchase the Upgrade
            m_PurchaseLink              = "http://www.vendor.example/buynow?Product=DayNotezPPC&Retailer=Vendor&Pt=4";
            
            // List Display Colors
            m_ListColorUnselected       = Color.White.ToArgb();
            m_ListColorSelected         = SystemColors.Info.ToArgb();
            m_ListColorFindHighlight    = Color.Yellow.ToArgb();
            m_ListColorGroupSeparator   = Color.Plum.ToArgb();

            // Default Custom Colors to use for Customized Color Palettes.
	        m_ColorPickerCustomColors   = new int[16] 
            {
                SystemColors.Info.ToArgb(),
                Color.FromArgb(253, 186, 96).ToArgb(),
                Color.FromArgb(245, 224, 103).ToArgb(),
                Color.FromArgb(247, 250, 133).ToArgb(),
                Color.FromArgb(255, 244, 47).ToArgb(),
                Color.FromArgb(181, 251, 117).ToArgb(),
                Color.FromArgb( 95, 222, 133).ToArgb(),
                Color.FromArgb(124, 248, 235).ToArgb(),
                Color.FromArgb(143, 209, 228).ToArgb(),
                Color.FromArgb(141, 155, 252).ToArgb(),
                Color.FromArgb( 95,  88, 222).ToArgb(),
                Color.FromArgb(202, 137, 254).ToArgb(),
                Color.FromArgb(200, 188, 231).ToArgb(),
                Color.Plum.ToArgb(),
                Color.FromArgb(247, 179, 215).ToArgb(),
                Color.FromArgb(255,  66,  80).ToArgb()
            };
        }

        public string GetDefaultAppDocsDir ()
        {
            string docsDir      = string.Empty;
            string retDir;
            const string fallbackDocsDir = "\\My Documents";

            try
            {
                // Default for the DayNotez directory.
                docsDir = OpenNETCF.EnvironmentEx.GetFolderPath(OpenNETCF.EnvironmentEx.SpecialFolder.Personal);

                string companyDir   = DayNotezForm.DnzGetString("CompanyNameShort");
                string programDir   = DayNotezForm.DnzGetString("ProgramName");

                if (docsDir != string.Empty)
                {
                    retDir = docsDir;
                }
                else
                {
                    retDir = fallbackDocsDir;
                }
                
                if (companyDir != string.Empty)
                    retDir = Path.Combine(retDir, companyDir);
                if (programDir != string.Empty)
                    retDir = Path.Combine(retDir, programDir);
            }
            catch
            {
                if (docsDir != string.Empty)
                {
                    retDir = docsDir;
                }
                else
                {
                    retDir = fallbackDocsDir;
                }
            }

            return (retDir);
        }

        #endregion

        #region Save and Load Options

        public void Save()
        {
#if TRACE
            StatusLog.Trace("DayNotezOptions.Save called.");
#endif
            if (m_IsModified)
            {
                Stream osw = null;
                try
                {
                    if (Directory.Exists(AppDocsDirectory) == false)
                    {
                        // Try to create the directory.
                        try
                        {
#if TRACE
                            StatusLog.Trace("Save: Creating directory.");
#endif
                            Directory.CreateDirectory(AppDocsDirectory);
#if TRACE
                            StatusLog.Trace("Save: Directory created.");
#endif
                        }
                        catch {}
                    }

                    if (Directory.Exists(AppDocsDirectory) == false)
                    {
#if TRACE
                        StatusLog.Trace("Save: Dnz data directory does not exist; unable to save configuration.");
#endif
                    }
                    else
                    {
                        string optionsPath = Path.Combine(AppDocsDirectory, "Options.xml");
                        string tempPath = Path.Combine(AppDocsDirectory, "Options.tmp");

                        // Create the Options.tmp file for the new options.
                        osw = new FileStream(Path.Combine(AppDocsDirectory, "Options.tmp"), FileMode.Create);
                        XmlWriter writer = new XmlTextWriter(osw, Encoding.ASCII);
                        
                        writer.WriteStartDocument();
                        writer.WriteStartElement("DayNotezOptions");

                        writer.WriteElementString(TextDisplayTime, DisplayTime.ToString());
                        writer.WriteElementString(TextShowMinutes, ShowMinutes.ToString());
                        writer.WriteElementString(TextSIP, ((int)SIP).ToString());
                        writer.WriteElementString(TextSipWasOpened, SipWasOpened.ToString());

                        // Current List Mode settings.
                        writer.WriteElementString(TextCurrentDetailsMode, CurrentDetailsMode.ToString());
                        writer.WriteElementString(TextCurrentFilter, CurrentFilter.ToString());
                        writer.WriteElementString(TextCurrentDateFilter, CurrentDateFilter.ToString());
                        writer.WriteElementString(TextCurrentCategoryFilter, CurrentCategoryFilter.ToString());
                        writer.WriteElementString(TextCurrentCollapseAllSetting, CurrentCollapseAllSetting.ToString());
                        writer.WriteStartElement(TextCurrentCollapseExceptions);
                        foreach (long exception in CurrentCollapseExceptions)
                        {
                            writer.WriteElementString("Int64", exception.ToString());
                        }
                        writer.WriteEndElement();

                        writer.WriteElementString(TextCurrentSelectedNoteId, CurrentSelectedNoteId.ToString());

                        writer.WriteElementString(TextCurrentViewedNoteId, CurrentViewedNoteId.ToString());
                        writer.WriteElementString(TextCurrentViewedNoteOffset, CurrentViewedNoteOffset.ToString());
                        writer.WriteElementString(TextCurrentViewedDateAsLong, CurrentViewedDateAsLong.ToString());
                        writer.WriteElementString(TextCurrentNoteToolbarState, CurrentNoteToolbarState.ToString());
                        writer.WriteElementString(TextCurrentNoteVoicebarState, CurrentNoteVoicebarState.ToString());

                        // Save the Current Zoom.
                        writer.WriteElementString(TextCurrentZoom, CurrentZoom.ToString());

                        // Current Note Drawing Settings
                        writer.WriteElementString(TextCurrentPenColor, ((int)CurrentPenColor).ToString());
                        writer.WriteElementString(TextCurrentPenFillColor, ((int)CurrentPenFillColor).ToString());
                        writer.WriteElementString(TextCurrentPenFilled, (CurrentPenFilled).ToString());
                        writer.WriteElementString(TextCurrentPenWeight, ((int)CurrentPenWeight).ToString());

                        writer.WriteElementString(TextNextDbCompactAsLong, NextDbCompactAsLong.ToString());
                        writer.WriteElementString(TextCurrentCalendarDateAsLong, CurrentCalendarDateAsLong.ToString());

                        writer.WriteElementString(TextShowNewestFirst, ShowNewestFirst.ToString());
                        writer.WriteElementString(TextPrivateMode, ((int)PrivateMode).ToString());

                        // New Note Values
                        writer.WriteElementString(TextNewNoteUseTodaysDate, NewNoteUseTodaysDate.ToString());
                        writer.WriteElementString(TextNewNoteTemplateId, NewNoteTemplateId.ToString());
                        writer.WriteElementString(TextNewNoteTimeRoundBy, ((int)NewNoteTimeRoundBy).ToString());

                        // Day First Day of Week
                        writer.WriteElementString(TextDayFirstDayOfWeek, ((short)DayFirstDayOfWeek).ToString());

                        // Default Font.
                        writer.WriteElementString(TextDefaultFontFamily, DefaultFontFamily.ToString());
                        writer.WriteElementString(TextDefaultFontSize, DefaultFontSize.ToString());

                        // List Display Colors
                        writer.WriteElementString(TextListColorUnselected, ListColorUnselected.ToString());
                        writer.WriteElementString(TextListColorSelected, ListColorSelected.ToString());
                        writer.WriteElementString(TextListColorFindHighlight, ListColorFindHighlight.ToString());
                        writer.WriteElementString(TextListColorGroupSeparator, ListColorGroupSeparator.ToString());

                        // Custom Colors for the ColorPickerDlg
                        writer.WriteElementString(TextCustomColor1, CustomColor1.ToString());
                        writer.WriteElementString(TextCustomColor2, CustomColor2.ToString());
                        writer.WriteElementString(TextCustomColor3, CustomColor3.ToString());
                        writer.WriteElementString(TextCustomColor4, CustomColor4.ToString());
                        writer.WriteElementString(TextCustomColor5, CustomColor5.ToString());
                        writer.WriteElementString(TextCustomColor6, CustomColor6.ToString());
                        writer.WriteElementString(TextCustomColor7, CustomColor7.ToString());
                        writer.WriteElementString(TextCustomColor8, CustomColor8.ToString());
                        writer.WriteElementString(TextCustomColor9, CustomColor9.ToString());
                        writer.WriteElementString(TextCustomColor10, CustomColor10.ToString());
                        writer.WriteElementString(TextCustomColor11, CustomColor11.ToString());
                        writer.WriteElementString(TextCustomColor12, CustomColor12.ToString());
                        writer.WriteElementString(TextCustomColor13, CustomColor13.ToString());
                        writer.WriteElementString(TextCustomColor14, CustomColor14.ToString());
                        writer.WriteElementString(TextCustomColor15, CustomColor15.ToString());
                        writer.WriteElementString(TextCustomColor16, CustomColor16.ToString());

                        // Purchase link.
                        writer.WriteElementString(TextPurchaseLink, PurchaseLink.ToString());

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        writer.Close();
                        osw.Close();

                        // Now if the Options.tmp file was created, replace the Options.xml file
                        // with the new one.
                        if (File.Exists(optionsPath))
                        {
#if TRACE
                            StatusLog.Trace("Save: Deleting old.");
#endif
                            try
                            {
                                File.Delete(optionsPath);
                            }
                            catch {}
                        }

                        // Now move the new options file.
                        try
                        {
#if TRACE
                            StatusLog.Trace("Save: Moving new.");
#endif
                            File.Move(tempPath, optionsPath);
                        }
                        catch {}

#if TRACE
                        StatusLog.Trace("Save: Writing Options.xml is complete.");
#endif
                        // Indicate that the options are up-to-date with respect to the options file.
                        m_IsModified               = false;
                    }
                }
                catch (System.Exception ex)
                {
                    StatusLog.Log("DayNotezOptions.Save: Error saving settings. Exception Msg: {0}", ex.Message);
                }
                finally
                {
                    if (osw != null)
                        osw.Close();
                }
            }
#if TRACE
            StatusLog.Trace("DayNotezOptions.Save returning.");
#endif
        }

        public void SaveAppDocsDir (string docsDir)
        {
            RegistryKey rkyDayNotez = Registry.LocalMachine.CreateSubKey(DnRegKey);
            if (rkyDayNotez != null)
            {
                rkyDayNotez.Close();
                rkyDayNotez = Registry.LocalMachine.OpenSubKey(DnRegKey, true);
                if (rkyDayNotez != null)
                {
                    string dataDir  = Path.Combine(docsDir, m_DbFileName);
                    
                    rkyDayNotez.SetValue(DataPathRegValue, dataDir);

                    m_AppDocsDirectory = docsDir;

                    rkyDayNotez.Close();
                }
            }
        }

        public bool Load()
        {
            bool success = false;
            XmlTextReader reader = null;
            string optionsPath = Path.Combine(m_AppDocsDirectory, "Options.xml");
            try
            {
                if (File.Exists(optionsPath))
                {
                    reader = new XmlTextReader(optionsPath);
                    if (reader != null)
                    {
                        // Ignore whitespace
                        reader.WhitespaceHandling = WhitespaceHandling.None;
                        
                        // Position reader at beginning of data.
                        while (reader.Read()
                            && !(reader.NodeType == XmlNodeType.Element 
                                && reader.Name == "DayNotezOptions"))
                        {
                        }
                        
                        // Walk thru and read all the nodes.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                string elementName = reader.Name;

                                // Read the first text node in the array.
                                reader.Read();

                                switch (elementName[0])
                                {
                                    // Elements starting with C.
                                    case 'C':
                                    case 'c':
                                        if (elementName[2] == 'r')
                                        {
                                            if (elementName == TextCurrentCalendarDateAsLong)
                                            {
						                        CurrentCalendarDate = new DateTime(Parse(reader.Value, CurrentCalendarDateAsLong));
                                            }
                                            else if (elementName == TextCurrentCategoryFilter)
                                            {
						                        CurrentCategoryFilter = Parse(reader.Value, FormListMgr.CategoryIdAllCategories);
                                            }
                                            else if (elementName == TextCurrentCollapseAllSetting)
                                            {
						                        CurrentCollapseAllSetting = Parse(reader.Value, false);
                                            }
                                            else if (elementName == TextCurrentCollapseExceptions)
                                            {
                                                do
                                                {
                                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Int64")
                                                    {
                                                        // Read the int and add it to the list.
                                                        reader.Read();
                                                        if (reader.NodeType == XmlNodeType.Text)
                                                        {
					                                        CurrentCollapseExceptions.Add(Int64.Parse(reader.Value));
                                                        }
                                                    }
                                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TextCurrentCollapseExceptions)
                                                    {
                                                        break;
                                                    }
                                                } while (reader.Read());
                                            }
                                            else if (elementName == TextCurrentDateFilter)
                                            {
						                        CurrentDateFilter = Parse(reader.Value, 0);
                                            }
                                            else if (elementName == TextCurrentDetailsMode)
                                            {
						                        CurrentDetailsMode = Parse(reader.Value, false);
                                            }
                                            else if (elementName == TextCurrentFilter)
                                            {
						                        CurrentFilter = Parse(reader.Value, FormListMgr.FilterIdNoFilter);
                                            }
                                            else if (elementName == TextCurrentNoteToolbarState)
                                            {
						                        CurrentNoteToolbarState = Parse(reader.Value, true);
                                            }
                                            else if (elementName == TextCurrentNoteVoicebarState)
                                            {
						                        CurrentNoteVoicebarState = Parse(reader.Value, false);
                                            }
                                            else if (elementName == TextCurrentPenColor)
                                            {
						                        CurrentPenColor = (RichInkFontColor)Parse(reader.Value, (int)RichInkFontColor.Black);
                                            }
                                            else if (elementName == TextCurrentPenFillColor)
                                            {
						                        CurrentPenFillColor = (RichInkFontColor)Parse(reader.Value, (int)RichInkFontColor.Transparent);
                                            }
                                            else if (elementName == TextCurrentPenFilled)
                                            {
						                        CurrentPenFilled = Parse(reader.Value, (short)0);
                                            }
                                            else if (elementName == TextCurrentPenWeight)
                                            {
						                        CurrentPenWeight = (RichInkPenWeight)Parse(reader.Value, (int)RichInkPenWeight.Normal);
                                            }
                                            else if (elementName == TextCurrentSelectedNoteId)
                                            {
						                        CurrentSelectedNoteId = Parse(reader.Value, -1);
                                            }
                                            else if (elementName == TextCurrentViewedDateAsLong)
                                            {
						                        CurrentViewedDate = new DateTime(Parse(reader.Value, CurrentViewedDateAsLong));
                                            }
                                            else if (elementName == TextCurrentViewedNoteId)
                                            {
						                        CurrentViewedNoteId = Parse(reader.Value, -1);
                                            }
                                            else if (elementName == TextCurrentViewedNoteOffset)
                                            {
						                        CurrentViewedNoteOffset = Parse(reader.Value, 0);
                                            }
                                            else if (elementName == TextCurrentZoom)
                                            {
						                        CurrentZoom = Parse(reader.Value, 1.0f);
                                            }
                                        }
                                        else if (elementName.Length >= 12)
                                        {
                                            if (elementName.StartsWith("CustomColor"))
                                            {
                                                int color = Parse(reader.Value, -1);
                                                if (color != -1)
                                                {
                                                    if (elementName[11] == '1')
                                                    {
                                                        if (elementName.Length == 12)
                                                        {
					                                        CustomColor1 = color;
                                                        }
                                                        else if (elementName[12] == '0')
                                                        {
					                                        CustomColor10 = color;
                                                        }
                                                        else if (elementName[12] == '1')
                                                        {
					                                        CustomColor11 = color;
                                                        }
                                                        else if (elementName[12] == '2')
                                                        {
					                                        CustomColor12 = color;
                                                        }
                                                        else if (elementName[12] == '3')
                                                        {
					                                        CustomColor13 = color;
                                                        }
                                                        else if (elementName[12] == '4')
                                                        {
					                                        CustomColor14 = color;
                                                        }
                                                        else if (elementName[12] == '5')
                                                        {
					                                        CustomColor15 = color;
                                                        }
                                                        else if (elementName[12] == '6')
                                                        {
					                                        CustomColor16 = color;
                                                        }
                                                    }
                                                    else if (elementName[11] == '2')
                                                    {
					                                    CustomColor2 = color;
                                                    }
                                                    else if (elementName[11] == '3')
                                                    {
					                                    CustomColor3 = color;
                                                    }
                                                    else if (elementName[11] == '4')
                                                    {
					                                    CustomColor4 = color;
                                                    }
                                                    else if (elementName[11] == '5')
                                                    {
					                                    CustomColor5 = color;
                                                    }
                                                    else if (elementName[11] == '6')
                                                    {
					                                    CustomColor6 = color;
                                                    }
                                                    else if (elementName[11] == '7')
                                                    {
					                                    CustomColor7 = color;
                                                    }
                                                    else if (elementName[11] == '8')
                                                    {
					                                    CustomColor8 = color;
                                                    }
                                                    else if (elementName[11] == '9')
                                                    {
					                                    CustomColor9 = color;
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    // Elements starting with D
                                    case 'D':
                                    case 'd':
                                        if (elementName == TextDayFirstDayOfWeek)
                                        {
						                    DayFirstDayOfWeek = (Day)(short)Parse(reader.Value, (int)Day.Sunday);
                                        }
                                        else if (elementName == TextDefaultFontFamily)
                                        {
						                    DefaultFontFamily = reader.Value;
                                        }
                                        else if (elementName == TextDefaultFontSize)
                                        {
						                    DefaultFontSize = Parse(reader.Value, 8.0f);
                                        }
                                        else if (elementName == TextDisplayTime)
                                        {
						                    DisplayTime = Parse(reader.Value, true);
                                        }
                                        break;

                                    // Elements starting with L
                                    case 'L':
                                    case 'l':
                                        if (elementName == TextListColorFindHighlight)
                                        {
						                    ListColorFindHighlight = Parse(reader.Value, Color.Yellow.ToArgb());
                                        }
                                        else if (elementName == TextListColorGroupSeparator)
                                        {
						                    ListColorGroupSeparator = Parse(reader.Value, Color.Plum.ToArgb());
                                        }
                                        else if (elementName == TextListColorSelected)
                                        {
						                    ListColorSelected = Parse(reader.Value, SystemColors.Info.ToArgb());
                                        }
                                        else if (elementName == TextListColorUnselected)
                                        {
						                    ListColorUnselected = Parse(reader.Value, Color.White.ToArgb());
                                        }
                                        break;

                                    // Elements starting with N
                                    case 'N':
                                    case 'n':
                                        if (elementName == TextNewNoteTemplateId)
                                        {
						                    NewNoteTemplateId = Parse(reader.Value, FormListMgr.TemplateIdNoneSelected);
                                        }
                                        else if (elementName == TextNewNoteTimeRoundBy)
                                        {
						                    NewNoteTimeRoundBy = (RoundByEnum)Parse(reader.Value, (int)RoundByEnum.None);
                                        }
                                        else if (elementName == TextNewNoteUseTodaysDate)
                                        {
						                    NewNoteUseTodaysDate = Parse(reader.Value, true);
                                        }
                                        else if (elementName == TextNextDbCompactAsLong)
                                        {
						                    NextDbCompact = new DateTime(Parse(reader.Value, DateTime.MinValue.Ticks));
                                        }
                                        break;

                                    // Elements starting with P
                                    case 'P':
                                    case 'p':
                                        if (elementName == TextPrivateMode)
                                        {
						                    PrivateMode = (PrivateModeEnum)Parse(reader.Value, (int)PrivateModeEnum.PrivateModeShow);
                                        }
                                        else if (elementName == TextPurchaseLink)
                                        {
						                    PurchaseLink = reader.Value;
                                        }
                                        break;

                                    // Elements starting with S
                                    case 'S':
                                    case 's':
                                        if (elementName == TextSIP)
                                        {
						                    SIP = (DisplaySipEnum)Parse(reader.Value, (int)DisplaySipEnum.SipAutoMemory);
                                        }
                                        else if (elementName == TextShowMinutes)
                                        {
						                    ShowMinutes = Parse(reader.Value, true);
                                        }
                                        else if (elementName == TextShowNewestFirst)
                                        {
						                    ShowNewestFirst = Parse(reader.Value, false);
                                        }
                                        else if (elementName == TextSipWasOpened)
                                        {
						                    SipWasOpened = Parse(reader.Value, true);
                                        }
                                        break;
                                }
                            }
                        }

                        m_IsModified = false;
                        success = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                StatusLog.Log("DayNotezMain_Load: Error loading option settings. Error: {0}", ex.Message);
                string message = DayNotezForm.DnzGetString("ErrLoadOptions");
                if (message != string.Empty)
                {
                    MessageBox.Show(
                        DayNotezForm.DnzGetString("ErrLoadOptions"),
                        DayNotezForm.DnzGetString("ProgramName"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2);
                }

                // Restore defaults.
                SetDefaults();
                m_IsModified = true;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return (success);
        }

        #endregion

        #region Parse Values.

        private bool Parse (string value, bool defaultValue)
        {
            bool parsedValue = defaultValue;

            try
            {
                parsedValue = Boolean.Parse(value);
            }
            catch {}

            return (parsedValue);
        }

        private short Parse (string value, short defaultValue)
        {
            short parsedValue = defaultValue;

            try
            {
                parsedValue = Int16.Parse(value);
            }
            catch {}

            return (parsedValue);
        }

        private int Parse (string value, int defaultValue)
        {
            int parsedValue = defaultValue;

            try
            {
                parsedValue = Int32.Parse(value);
            }
            catch {}

            return (parsedValue);
        }

        private long Parse (string value, long defaultValue)
        {
            long parsedValue = defaultValue;

            try
            {
                parsedValue = Int64.Parse(value);
            }
            catch {}

            return (parsedValue);
        }

        private float Parse (string value, float defaultValue)
        {
            float parsedValue = defaultValue;

            try
            {
                parsedValue = float.Parse(value);
            }
            catch {}

            return (parsedValue);
        }
        
        #endregion

        #region Options Value Properties

        public bool   DisplayTime
        {
            get
            {
                return (m_DisplayTime);
            }
            set
            {
                if (m_DisplayTime != value)
                {
                    m_DisplayTime = value;
                    m_IsModified = true;
                }
            }
        }


        public bool   ShowMinutes
        {
            get
            {
                return (m_ShowMinutes);
            }
            set
            {
                if (m_ShowMinutes != value)
                {
                    m_ShowMinutes = value;
                    m_IsModified = true;
                }
            }

        }

        
        public DisplaySipEnum SIP
        {
            get
            {
                return (m_DisplaySip);
            }
            set
            {
                if (m_DisplaySip != value)
                {
                    m_DisplaySip = value;
                    m_IsModified = true;
                }
            }
        }


        public bool   SipWasOpened
        {
            get
            {
                return (m_SipWasOpened);
            }
            set
            {
                if (m_SipWasOpened != value)
                {
                    m_SipWasOpened = value;
                    m_IsModified = true;
                }
            }
        }
        

        public bool    CurrentDetailsMode
        {
            get
            {
                return (m_CurrentDetailsMode);
            }
            set
            {
                if (m_CurrentDetailsMode != value)
                {
                    m_CurrentDetailsMode = value;
                    m_IsModified = true;
                }
            }
        }


        public int   CurrentFilter
        {
            get
            {
                return (m_CurrentFilter);
            }
            set
            {
                if (m_CurrentFilter != value)
                {
                    m_CurrentFilter = value;
                    m_IsModified = true;
                }
            }
        }


        public int   CurrentDateFilter
        {
            get
            {
                return (m_CurrentDateFilter);
            }
            set
            {
                if (m_CurrentDateFilter != value)
                {
                    m_CurrentDateFilter = value;
                    m_IsModified = true;
                }
            }
        }

        public int   CurrentCategoryFilter
        {
            get
            {
                return (m_CurrentCategoryFilter);
            }
            set
            {
                if (m_CurrentCategoryFilter != value)
                {
                    m_CurrentCategoryFilter = value;
                    m_IsModified = true;
                }
            }
        }

        
        public bool CurrentCollapseAllSetting
        {
            get
            {
                return (m_CurrentCollapseAllSetting);
            }
            set
            {
                if (m_CurrentCollapseAllSetting != value)
                {
                    m_CurrentCollapseAllSetting = value;
                    m_IsModified = true;
                }
            }
        }

        public ArrayList CurrentCollapseExceptionsArray
        {
            get
            {
                return (m_CurrentCollapseExceptions.GetArray());
            }
        }


        public IntArray CurrentCollapseExceptions
        {
            get
            {
                return (m_CurrentCollapseExceptions);
            }
            set
            {
                if (m_CurrentCollapseExceptions != value)
                {
                    m_CurrentCollapseExceptions = value;
                    m_IsModified = true;
                }
            }
        }
        

        public int CurrentSelectedNoteId
        {
            get
            {
                return (m_CurrentSelectedNoteId);
            }
            set
            {
                if (m_CurrentSelectedNoteId != value)
                {
                    m_CurrentSelectedNoteId = value;
                    m_IsModified = true;
                }
            }
        }


        public int   CurrentViewedNoteId
        {
            get
            {
                return (m_CurrentViewedNoteId);
            }
            set
            {
                if (m_CurrentViewedNoteId != value)
                {
                    m_CurrentViewedNoteId = value;
                    m_IsModified = true;
                }
            }
        }
        

        public int CurrentViewedNoteOffset
        {
            get
            {
                return m_CurrentViewedNoteOffset;
            }
            set
            {
                if (m_CurrentViewedNoteOffset != value)
                {
                    m_CurrentViewedNoteOffset = value;
                    m_IsModified = true;
                }
            }
        }


        public DateTime CurrentViewedDate
        {
            get
            {
                return (m_CurrentViewedDate);
            }
            set
            {
                if (m_CurrentViewedDate != value)
                {
                    m_CurrentViewedDate = value;
                    m_IsModified = true;
                }
            }
        }
        

        public long  CurrentViewedDateAsLong
        {
            get
            {
                return (m_CurrentViewedDate.Ticks);
            }
        }


        public DateTime CurrentCalendarDate
        {
            get
            {
                return (m_CurrentCalendarDate);
            }
            set
            {
                if (m_CurrentCalendarDate != value)
                {
                    m_CurrentCalendarDate = value;
                    m_IsModified = true;
                }
            }
        }
        

        public bool CurrentNoteToolbarState
        {
            get
            {
                return (m_CurrentNoteToolbarState);
            }
            set
            {
                if (m_CurrentNoteToolbarState != value)
                {
                    m_CurrentNoteToolbarState = value;
                    m_IsModified = true;
                }
            }
        }

        public bool CurrentNoteVoicebarState
        {
            get
            {
                return (m_CurrentNoteVoicebarState);
            }
            set
            {
                if (m_CurrentNoteVoicebarState != value)
                {
                    m_CurrentNoteVoicebarState = value;
                    m_IsModified = true;
                }
            }
        }


        public float CurrentZoom
        {
            get
            {
                return (m_CurrentZoom);
            }
            set
            {
                if (m_CurrentZoom != value)
                {
                    m_CurrentZoom = value;
                    m_IsModified = true;
                }
            }
        }


        public RichInkFontColor CurrentPenColor
        {
            get
            {
                return ((RichInkFontColor)m_CurrentPenColor);
            }
            set
            {
                if (m_CurrentPenColor != (int)value)
                {
                    m_CurrentPenColor = (int)value;
                    m_IsModified = true;
                }
            }
        }


        public RichInkFontColor CurrentPenFillColor
        {
            get
            {
                return ((RichInkFontColor)m_CurrentPenFillColor);
            }
            set
            {
                if (m_CurrentPenFillColor != (int)value)
                {
                    m_CurrentPenFillColor = (int)value;
                    m_IsModified = true;
                }
            }
        }


        public short CurrentPenFilled
        {
            get
            {
                return (m_CurrentPenFilled);
            }
            set
            {
                if (m_CurrentPenFilled != value)
                {
                    m_CurrentPenFilled = value;
                    m_IsModified = true;
                }
            }
        }

        
        public RichInkPenWeight CurrentPenWeight
        {
            get
            {
                return ((RichInkPenWeight)m_CurrentPenWeight);
            }
            set
            {
                if (m_CurrentPenWeight != (int)value)
                {
                    m_CurrentPenWeight = (int)value;
                    m_IsModified = true;
                }
            }
        }
        

        public DateTime NextDbCompact
        {
            get
            {
                return (m_NextDbCompact);
            }
            set
            {
                if (m_NextDbCompact != value)
                {
                    m_NextDbCompact = value;
                    m_IsModified = true;
                }
            }
        }
        
        
        public long NextDbCompactAsLong
        {
            get
            {
                return (m_NextDbCompact.Ticks);
            }
        }


        public long CurrentCalendarDateAsLong
        {
            get
            {
                return (m_CurrentCalendarDate.Ticks);
            }
        }


        public bool   ShowNewestFirst
        {
            get
            {
                return (m_ShowNewestFirst);
            }
            set
            {
                if (m_ShowNewestFirst != value)
                {
                    m_ShowNewestFirst = value;
                    m_IsModified = true;
                }
            }
        }


        public PrivateModeEnum PrivateMode
        {
            get
            {
                return (m_PrivateMode);
            }
            set
            {
                if (m_PrivateMode != value)
                {
                    m_PrivateMode = value;
                    m_IsModified = true;
                }
            }
        }    
        
        
        public bool NewNoteUseTodaysDate
        {
            get
            {
                return (m_NewNoteUseTodaysDate);
            }
            set
            {
                if (m_NewNoteUseTodaysDate != value)
                {
                    m_NewNoteUseTodaysDate = value;
                    m_IsModified = true;
                }
            }
        }        
        
        
        public int NewNoteTemplateId
        {
            get
            {
                return (m_NewNoteTemplateId);
            }
            set
            {
                if (m_NewNoteTemplateId != value)
                {
                    m_NewNoteTemplateId = value;
                    m_IsModified = true;
                }
            }
        }

        
        public RoundByEnum NewNoteTimeRoundBy
        {
            get
            {
                return (m_NewNoteTimeRoundBy);
            }
            set
            {
                if (m_NewNoteTimeRoundBy != value)
                {
                    m_NewNoteTimeRoundBy = value;
                    m_IsModified = true;
                }
            }
        }


        public DayOfWeek DateTimeFirstDayOfWeek
        {
            get
            {
                DayOfWeek retVal = DayOfWeek.Sunday;
                switch (m_FirstDayOfWeek)
                {
                    default:
                    case Day.Sunday:
                        retVal = DayOfWeek.Sunday;
                        break;
                    case Day.Monday:
                        retVal = DayOfWeek.Monday;
                        break;
                }
                return (retVal);
            }
            set
            {
                switch (value)
                {
                    default:
                        break;
                    case DayOfWeek.Sunday:
                        if (m_FirstDayOfWeek != Day.Sunday)
                        {
                            m_FirstDayOfWeek = Day.Sunday;
                            m_IsModified = true;
                        }
                        break;
                    case DayOfWeek.Monday:
                        if (m_FirstDayOfWeek != Day.Monday)
                        {
                            m_FirstDayOfWeek = Day.Monday;
                            m_IsModified = true;
                        }
                        break;
                }
            }
        }


        public Day DayFirstDayOfWeek
        {
            get
            {
                return (m_FirstDayOfWeek);
            }
            set
            {
                if (m_FirstDayOfWeek != value)
                {
                    m_FirstDayOfWeek = value;
                    m_IsModified = true;
                }
            }
        }

                
        public string GetUserPassword()
        {
            return (m_UserPassword);
        }


        public void SetUserPassword (string password)
        {
            m_UserPassword = password;
        }

        
        public void LoadUserPassword (SqlCeCommand dbCommand )
        {
            try
            {
                const string cmdSelPwd = "SELECT ParameterValue FROM MiscValues WHERE ParameterName = '" 
                                            + HandshakeKey + "'";

                dbCommand.CommandText = cmdSelPwd;

                object objPwd = dbCommand.ExecuteScalar();
                
                m_UserPasswordInDb = objPwd as string;
                if (m_UserPasswordInDb == null)
                {
                    m_UserPassword = string.Empty;
                }
                else
                {
                    m_UserPassword = m_UserPasswordInDb;
                }
            }
            catch (System.Data.SqlServerCe.SqlCeException ex)
            {
                DayNotezDb.Db.ShowErrors(ex, "LoadUserPassword: Database Exception");
            }
            finally
            {
                dbCommand.Dispose();
            }
        }

        
        public void SaveUserPassword (SqlCeCommand dbCommand)
        {
            if (m_UserPasswordInDb != m_UserPassword)
            {
                if (m_UserPasswordInDb != null || m_UserPassword != string.Empty)
                {
                    try
                    {
                        if (m_UserPasswordInDb != null)
                        {
                            dbCommand.CommandText = "UPDATE MiscValues SET ParameterValue = @ParameterValue"
                                + " WHERE ParameterName = '"
                                + HandshakeKey
                                + "'";
                        }
                        else
                        {
                            dbCommand.CommandText = "INSERT INTO MiscValues (ParameterName, ParameterValue) VALUES('"
                                + HandshakeKey
                                + "', @ParameterValue)";
                        }
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add(new SqlCeParameter("@ParameterValue", m_UserPassword ?? string.Empty));
                        dbCommand.ExecuteNonQuery();

                        m_UserPasswordInDb = m_UserPassword;
                    }
                    catch (System.Data.SqlServerCe.SqlCeException ex)
                    {
                        DayNotezDb.Db.ShowErrors(ex, "SaveUserPassword: Database Exception");
                    }
                    finally
                    {
                        dbCommand.Dispose();
                    }
                }
                else
                {
                    dbCommand.Dispose();
                }
            }
            else
            {
                dbCommand.Dispose();
            }
        }

        public bool IsOptionsModified
        {
            get
            {
                return (m_IsModified);
            }
        }


        public string DefaultFontFamily
        {
            get
            {
                return (m_DefaultFontFamily);
            }
            set
            {
                if (m_DefaultFontFamily != value)
                {
                    m_DefaultFontFamily = value;
                    m_IsModified = true;
                }
            }
        }

        public float DefaultFontSize
        {
            get
            {
                return (m_DefaultFontSize);
            }
            set
            {
                if (m_DefaultFontSize != value)
                {
                    m_DefaultFontSize = value;
                    m_IsModified = true;
                }
            }
        }
        
        
        public int ListColorUnselected
        {
            get
            {
                return (m_ListColorUnselected);
            }
            set
            {
                if (m_ListColorUnselected != value)
                {
                    m_ListColorUnselected = value;
                    m_IsModified = true;
                }
            }
        }
        
        public int ListColorSelected
        {
            get
            {
                return (m_ListColorSelected);
            }
            set
            {
                if (m_ListColorSelected != value)
                {
                    m_ListColorSelected = value;
                    m_IsModified = true;
                }
            }
        }        

        
        public int ListColorFindHighlight
        {
            get
            {
                return (m_ListColorFindHighlight);
            }
            set
            {
                if (m_ListColorFindHighlight != value)
                {
                    m_ListColorFindHighlight = value;
                    m_IsModified = true;
                }
            }
        }

        
        public int ListColorGroupSeparator
        {
            get
            {
                return (m_ListColorGroupSeparator);
            }
            set
            {
                if (m_ListColorGroupSeparator != value)
                {
                    m_ListColorGroupSeparator = value;
                    m_IsModified = true;
                }
            }
        }        


        public int CustomColor1 
        {
            get
            {
                return (m_ColorPickerCustomColors[0]);
            }
            set
            {
                m_ColorPickerCustomColors[0] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor2 
        {
            get
            {
                return (m_ColorPickerCustomColors[1]);
            }
            set
            {
                m_ColorPickerCustomColors[1] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor3 
        {
            get
            {
                return (m_ColorPickerCustomColors[2]);
            }
            set
            {
                m_ColorPickerCustomColors[2] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor4 
        {
            get
            {
                return (m_ColorPickerCustomColors[3]);
            }
            set
            {
                m_ColorPickerCustomColors[3] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor5 
        {
            get
            {
                return (m_ColorPickerCustomColors[4]);
            }
            set
            {
                m_ColorPickerCustomColors[4] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor6 
        {
            get
            {
                return (m_ColorPickerCustomColors[5]);
            }
            set
            {
                m_ColorPickerCustomColors[5] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor7 
        {
            get
            {
                return (m_ColorPickerCustomColors[6]);
            }
            set
            {
                m_ColorPickerCustomColors[6] = value;
                m_IsModified = true;
            }
        }
        

        public int CustomColor8 
        {
            get
            {
                return (m_ColorPickerCustomColors[7]);
            }
            set
            {
                m_ColorPickerCustomColors[7] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor9 
        {
            get
            {
                return (m_ColorPickerCustomColors[8]);
            }
            set
            {
                m_ColorPickerCustomColors[8] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor10 
        {
            get
            {
                return (m_ColorPickerCustomColors[9]);
            }
            set
            {
                m_ColorPickerCustomColors[9] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor11 
        {
            get
            {
                return (m_ColorPickerCustomColors[10]);
            }
            set
            {
                m_ColorPickerCustomColors[10] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor12 
        {
            get
            {
                return (m_ColorPickerCustomColors[11]);
            }
            set
            {
                m_ColorPickerCustomColors[11] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor13 
        {
            get
            {
                return (m_ColorPickerCustomColors[12]);
            }
            set
            {
                m_ColorPickerCustomColors[12] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor14 
        {
            get
            {
                return (m_ColorPickerCustomColors[13]);
            }
            set
            {
                m_ColorPickerCustomColors[13] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor15 
        {
            get
            {
                return (m_ColorPickerCustomColors[14]);
            }
            set
            {
                m_ColorPickerCustomColors[14] = value;
                m_IsModified = true;
            }
        }


        public int CustomColor16 
        {
            get
            {
                return (m_ColorPickerCustomColors[15]);
            }
            set
            {
                m_ColorPickerCustomColors[15] = value;
                m_IsModified = true;
            }
        }

        public int[] GetColorPickerCustomColors()
        {
            return (m_ColorPickerCustomColors);
        }

        public string PurchaseLink
        {
            get
            {
                return (m_PurchaseLink);
            }
            set
            {
                if (m_PurchaseLink != value)
                {
                    m_PurchaseLink = value;
                    m_IsModified = true;
                }
            }
        }
        
        
        public string DbFileName
        {
            get
            {
                return (m_DbFileName);
            }
        }
        
        
        public string AppDocsDirectory
        {
            get
            {
                return (m_AppDocsDirectory);
            }
        }
        
        #endregion

        #region Options Register Strings and Text Strings for the Options.xml file.

        public const string DnRegKey              = @"Software\Dordenex Software\DayNotez";
        private const string DataPathRegValue     = "DataPath";
        private const string DefaultDnDbName      = "DayNotezDb.sdf";

        // XML Strings
        private const string HandshakeKey                 = "HandshakeData";
        private const string TextDisplayTime              = "DisplayTime";
        private const string TextShowMinutes              = "ShowMinutes";
        private const string TextSIP                      = "SIP";
        private const string TextSipWasOpened             = "SipWasOpened";

        private const string TextCurrentDetailsMode       = "CurrentDetailsMode";
        private const string TextCurrentFilter            = "CurrentFilter";
        private const string TextCurrentDateFilter        = "CurrentDateFilter";
        private const string TextCurrentCategoryFilter    = "CurrentCategoryFilter";
        private const string TextCurrentCollapseAllSetting = "CurrentCollapseAllSetting";
        private const string TextCurrentCollapseExceptions = "CurrentCollapseExceptions";
        private const string TextCurrentSelectedNoteId    = "CurrentSelectedNoteId";

        private const string TextCurrentViewedNoteId      = "CurrentViewedNoteId";
        private const string TextCurrentViewedNoteOffset  = "CurrentViewedNoteOffset";
        private const string TextCurrentViewedDateAsLong  = "CurrentViewedDateAsLong";
        private const string TextCurrentNoteToolbarState  = "CurrentNoteToolbarState";
        private const string TextCurrentNoteVoicebarState = "CurrentNoteVoicebarState";

        private const string TextCurrentZoom              = "CurrentZoom";

        private const string TextCurrentPenColor          = "CurrentPenColor";
        private const string TextCurrentPenFillColor      = "CurrentPenFillColor";
        private const string TextCurrentPenFilled         = "CurrentPenFilled";
        private const string TextCurrentPenWeight         = "CurrentPenWeight";
        
        private const string TextNextDbCompactAsLong      = "NextDbCompactAsLong";

        private const string TextCurrentCalendarDateAsLong = "CurrentCalendarDateAsLong";
        
        private const string TextShowNewestFirst          = "ShowNewestFirst";
        private const string TextPrivateMode              = "PrivateMode";

        private const string TextNewNoteUseTodaysDate     = "NewNoteUseTodaysDate";
        private const string TextNewNoteTemplateId        = "NewNoteTemplateId";
        private const string TextNewNoteTimeRoundBy       = "NewNoteTimeRoundBy";

        private const string TextDayFirstDayOfWeek        = "DayFirstDayOfWeek";

        private const string TextDefaultFontFamily        = "DefaultFontFamily";
        private const string TextDefaultFontSize          = "DefaultFontSize";

        private const string TextListColorUnselected      = "ListColorUnselected";
        private const string TextListColorSelected        = "ListColorSelected";
        private const string TextListColorFindHighlight   = "ListColorFindHighlight";
        private const string TextListColorGroupSeparator  = "ListColorGroupSeparator";


        private const string TextCustomColor1             = "CustomColor1";
        private const string TextCustomColor2             = "CustomColor2";
        private const string TextCustomColor3             = "CustomColor3";
        private const string TextCustomColor4             = "CustomColor4";
        private const string TextCustomColor5             = "CustomColor5";
        private const string TextCustomColor6             = "CustomColor6";
        private const string TextCustomColor7             = "CustomColor7";
        private const string TextCustomColor8             = "CustomColor8";
        private const string TextCustomColor9             = "CustomColor9";
        private const string TextCustomColor10             = "CustomColor10";
        private const string TextCustomColor11             = "CustomColor11";
        private const string TextCustomColor12             = "CustomColor12";
        private const string TextCustomColor13             = "CustomColor13";
        private const string TextCustomColor14             = "CustomColor14";
        private const string TextCustomColor15             = "CustomColor15";
        private const string TextCustomColor16             = "CustomColor16";

        private const string TextPurchaseLink             = "PurchaseLink";
        #endregion
    }
}
