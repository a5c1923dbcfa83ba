/*
 * Supplies design-time type converters that control how property values of IE add-in components
 * are shown and edited in a property grid. The enum converters turn a value into display text and
 * parse semicolon-separated text back into the enum. Each token is trimmed and compared through
 * Globals.CompareOBDELIXStrings, and unrecognized tokens are either ignored or mapped to a
 * fallback; several of these converters also offer a fixed dropdown. The collection converters
 * show a fixed label such as "(Commands)" in place of any collection. The image-index converter
 * reads the edited menu item's ImageList to clamp typed numbers and to fill its dropdown. The
 * broker converter walks the open Visual Studio solution through EnvDTE to list projects whose
 * app.config carries a BROKER_GUID setting.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Design
{
	/// <summary>
	/// Display user friendly names in designer for ImageIndex property of menu items
	/// </summary>
	[ComVisible(false)]
    public class AdvancedImageIndexConverter : ImageIndexConverter
    {
        /// <summary>
        /// Turns grid text into an image index. "(none)" and the empty string give -1; other text
        /// is parsed as an integer and, when an ImageList is available, clamped into range.
        /// Non-string input returns null rather than deferring to the base converter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            if (value is string)
            {
                if (!ObroVik.Design.Globals.CompareOBDELIXStrings((string)value, "(none)") &&
                    ((string)value != string.Empty))
                {
                    // Starts at -1 so that text int.Parse rejects, such as "abc" or a number too
                    // large for int, falls through as -1, because the catch discards the
                    // exception.
                    int imgValue = -1;
                    try
                    {
                        imgValue = int.Parse((string)value);
                    }
                    catch { }

                    // Only an IMenuItem instance supplies an image list. For any other instance
                    // imgList stays null and the parsed number is returned without clamping, so
                    // "42" stays 42.
                    ImageList imgList = null;
                    if (context.Instance is IMenuItem)
                    {
                        imgList = (context.Instance as IMenuItem).ImageList;
                    }

                    if (imgList != null)
                    {
                        // Values past the last index are pulled back to the last index. A
                        // negative value, including -1 from unparseable text, becomes -1, which is
                        // displayed as "(none)".
                        if (imgValue >= imgList.Images.Count)
                        {
                            // Example: with 3 images, "7" becomes 2. With an empty ImageList the
                            // count is 0, so even "0" ends up as 0 - 1 = -1.
                            imgValue = imgList.Images.Count - 1;
                        }
                        else if (imgValue < 0)
                        {
                            imgValue = -1;
                        }
                    }
                    return imgValue;
                }
                // Reached for "(none)" and for the empty string, the same -1 that ConvertTo shows
                // as "(none)".
                return -1;
            }
            return null;
        }
        /// <summary>
        /// Shows 0 and above as the plain number and any negative index as "(none)", which
        /// ConvertFrom maps back to -1. A value that is not an int yields null whatever the
        /// destination type.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType) 
        {
            if (value is int)
            {
                if ((int)value >= 0)
                    return ((int)value).ToString();
                return "(none)";
            }
            return null;
        }
        /// <summary>
        /// Builds the dropdown as 0 through Count-1 followed by -1, so "(none)" is listed last.
        /// With no instance, a non-IMenuItem instance or no ImageList, the collection is empty.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList cValues = new ArrayList();
			if (context.Instance != null)
			{
                ImageList imgList = null;
                if(context.Instance is IMenuItem)
                {
                    imgList = (context.Instance as IMenuItem).ImageList;
                }
                if (imgList != null)
                {
                    for (int i = 0; i < imgList.Images.Count; i++)
                    {
                        cValues.Add(i);
                    }
                    cValues.Add(-1);
                }
			}
            StandardValuesCollection cRet = new StandardValuesCollection(cValues);
            return cRet;
        }
        /// <summary>
        /// The dropdown is offered only when the grid has an instance to read the ImageList from.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
			if (context.Instance != null)
				return true;
			return false;
        }

    }

	/// <summary>
	/// collection converter for Controls property of toolbars (IE)
	/// </summary>
	[ComVisible(false)]
    public class ADXIEToolbarControlCollectionConverter : CollectionConverter
	{
		public ADXIEToolbarControlCollectionConverter() : base() {}

        /// <summary>
        /// Any ICollection converted to string becomes the fixed label "(Controls)", whatever its
        /// contents. Other values and destinations go to CollectionConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
			{
				if (value is ICollection)
				{
					return "(Controls)";
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// collection converter for Commands property of many wizards (IE)
	/// </summary>
	[ComVisible(false)]
    public class ADXIECommandCollectionConverter : CollectionConverter
	{
		public ADXIECommandCollectionConverter() : base() {}

        /// <summary>
        /// Same pattern as the toolbar controls converter, with the label "(Commands)".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
			{
				if (value is ICollection)
				{
					return "(Commands)";
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Converter of ADXIECommandMenuType flags to String
	/// </summary>
	[ComVisible(false)]
    public class ADXIECommandMenuTypeConvertor : TypeConverter
	{
		#region Converter From/To
        /// <summary>
        /// Reports every destination type as supported, but only string is handled here; the rest
        /// go to the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
			return true;
        }
        /// <summary>
        /// Maps only the three single values to text. A value equal to none of them, such as Help
        /// and Tools combined, produces an empty string. The cast expects value to be an
        /// ADXIECommandMenuType.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
            {
                string s = string.Empty;
                ADXIECommandMenuType t = (ADXIECommandMenuType)value;
                if (t == ADXIECommandMenuType.DontShow) s = "Don't Show";
                else if (t == ADXIECommandMenuType.Help) s = "Help";
                else if (t == ADXIECommandMenuType.Tools) s = "Tools";
                return s;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
			return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// Starts from the value cast from 0 and ORs in one flag per semicolon-separated
				// token.
				ADXIECommandMenuType t = (ADXIECommandMenuType)0;
				
				string s = (string)value;
				string[] ss = s.Split(';');
				if (ss.Length > 0)
				{
					for (int i = 0; i < ss.Length; i++)
					{
						// Any token that matches none of the three names adds DontShow. Example:
						// "Help; Tools" gives Help | Tools, while "Help;xyz" gives Help |
						// DontShow.
						if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "don't show")) t |= ADXIECommandMenuType.DontShow;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "help")) t |= ADXIECommandMenuType.Help;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "tools")) t |= ADXIECommandMenuType.Tools;
						else t |= ADXIECommandMenuType.DontShow;
					}						
				}				
				// A string without ';' is a single token, so one name parses to one flag.
				return t;
			}
			return base.ConvertFrom(context, culture, value);
		}
		#endregion
		#region Self-Defined List Standard Value Support
        /// <summary>
        /// Returns the list of standard values.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>The collection of standard values.</returns>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Creates the collection
			System.Collections.ArrayList cValues = new ArrayList();
			// Lists each single value once; combinations are not offered in the dropdown.
			cValues.Add(ADXIECommandMenuType.DontShow);
			cValues.Add(ADXIECommandMenuType.Help);
			cValues.Add(ADXIECommandMenuType.Tools);
			StandardValuesCollection svcValues = new StandardValuesCollection(cValues);
			return svcValues;
		}
        /// <summary>
        /// Indicates whether or not the method GetStandardValues is supported.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>True if GetStandardValues is supported; otherwise, false.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// As with the image-index converter, the list is offered only when an instance is
			// being edited.
			if (context.Instance != null)
				return true;
			return false;
		}
		#endregion // Define list standard values support.
    }

	/// <summary>
	/// collection converter for Commands property of items and controls in many collections (IE)
	/// </summary>
	[ComVisible(false)]
    public class ADXIECommandsCollectionConverter : CollectionConverter
	{
		public ADXIECommandsCollectionConverter() : base() {}

        /// <summary>
        /// Same fixed-label pattern, showing "(Commands)" for the commands of items and controls.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
			{
				if (value is ICollection)
				{
					return "(Commands)";
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// collection converter for Controls property of items in OBDELIXMenu (IE)
	/// </summary>
	[ComVisible(false)]
    public class ADXIECommandsControlCollectionConverter : CollectionConverter
	{
		public ADXIECommandsControlCollectionConverter() : base() {}

        /// <summary>
        /// Same fixed-label pattern, showing "(Controls)" for the controls of menu items.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
			{
				if (value is ICollection)
				{
					return "(Controls)";
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

    /// <summary>
    /// collection converter for Items property of main menu (IE)
    /// </summary>
    [ComVisible(false)]
    public class ADXIEMainMenuItemCollectionConverter : CollectionConverter
    {
        public ADXIEMainMenuItemCollectionConverter() : base() { }

        /// <summary>
        /// Same fixed-label pattern, showing "(Items)" for main menu items.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                if (value is ICollection)
                {
                    return "(Items)";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// collection converter for Bars property (IE)
    /// </summary>
    [ComVisible(false)]
    public class ADXIEBarCollectionConverter : CollectionConverter
    {
        public ADXIEBarCollectionConverter() : base() { }

        /// <summary>
        /// Same fixed-label pattern, showing "(Bars)".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                if (value is ICollection)
                {
                    return "(Bars)";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// collection converter for Bars property of advanced bars (IE)
    /// </summary>
    [ComVisible(false)]
    public class ADXIEAdvancedBarCollectionConverter : CollectionConverter
    {
        public ADXIEAdvancedBarCollectionConverter() : base() { }

        /// <summary>
        /// Same label "(Bars)" as the plain bar collection converter, so the two are
        /// indistinguishable in the grid.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                if (value is ICollection)
                {
                    return "(Bars)";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
    /// <summary>
    /// collection converter for ToolBars property (IE)
    /// </summary>
    [ComVisible(false)]
    public class ADXIEToolBarCollectionConverter : CollectionConverter
    {
        public ADXIEToolBarCollectionConverter() : base() { }

        /// <summary>
        /// Same fixed-label pattern, showing "(ToolBars)".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                if (value is ICollection)
                {
                    return "(ToolBars)";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
    /// <summary>
    /// Converter of string to string to use for checking purposes
    /// </summary>    
    [ComVisible(false)]
    public class ADXIEForCheckingPurposesConverter : TypeConverter
    {
        /// <summary>
        /// Holds the last string passed through ConvertFrom. NewValue exposes it and lets callers
        /// overwrite it. The state lives on the converter instance, so every conversion made by
        /// that instance shares it.
        /// </summary>
        private string newValue = string.Empty;
        public ADXIEForCheckingPurposesConverter()
            : base() { }


        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Strings pass through unchanged; only a string value going to string is handled here.
            if (destinationType == typeof (System.String) && value is string)
            {
                return ((string) value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Records the incoming text before returning it, so NewValue can be read after the
                // grid has converted an edit.
                newValue = ((string)value);
                return newValue;
            }
            return base.ConvertFrom(context, culture, value);
        }
        public string NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }
    }

    /// <summary>
    /// converter to get a list of solution projects which have app.config with BROKER_GUID
    /// </summary>
    [ComVisible(false)]
    public class BrokerAppsConverter : TypeConverter
    {
        /// <summary>
        /// Text passes through unchanged in both directions; what this converter adds is the
        /// dropdown filled in GetStandardValues.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return (string)value;
            return base.ConvertFrom(context, culture, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String) && value is string)
                return (string)value;
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        /// <summary>
        /// Fills the dropdown with one "ProjectName: guid" entry per qualifying project. The
        /// ProjectItem is requested from the context as a service; if there is none, or no
        /// instance, the list is empty.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList cValues = new ArrayList();
            if (context.Instance != null)
            {
                EnvDTE.ProjectItem projectItem =
                    context.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                if (projectItem != null)
                {
                    try
                    {
                        EnvDTE.Solution solution = projectItem.DTE.Solution;
                        // EnvDTE collections are indexed from 1, hence the loop from 1 up to Count
                        // inclusive. Any exception ends the walk, and the entries added so far are
                        // still returned.
                        for (int i = 1; i <= solution.Projects.Count; i++)
                        {
                            EnvDTE.Project project = solution.Projects.Item(i);
                            SearchForBrokerProjects(project, cValues);
                        }
                    }
                    catch (Exception) { }
                }
            }
            StandardValuesCollection cRet = new StandardValuesCollection(cValues);
            return cRet;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (context.Instance != null)
                return true;
            return false;
        }

        /// <summary>
        /// True when the project's Kind equals this GUID, ignoring case. SearchForBrokerProjects
        /// then looks through the SubProject of each of its items instead of treating it as a code
        /// project.
        /// </summary>
        private bool IsSolutionFolder(EnvDTE.Project project)
        {
            return project.Kind.Equals("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Builds the key used to look up a native project's active configuration. Example:
        /// configuration Debug with platform Win32 gives "Debug|Win32"; an empty platform gives
        /// just "Debug".
        /// </summary>
        private static string GetProjectConfigurationName(EnvDTE.Project proj)
        {
            if (string.IsNullOrEmpty(proj.ConfigurationManager.ActiveConfiguration.PlatformName))
            {
                return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            }
            else
            {
                return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName + "|" +
                    proj.ConfigurationManager.ActiveConfiguration.PlatformName;
            }
        }
        /// <summary>
        /// Returns the trimmed value of the first appSettings add element whose key is exactly
        /// BROKER_GUID and whose value passes Utilities.TryParseGuid. A read or parse error, or no
        /// such entry, yields the empty string.
        /// </summary>
        private string GetBrokerGUID(string appConfigFilePath)
        {
            System.Xml.XmlTextReader xmlReader = null;
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                try
                {
                    xmlReader = new System.Xml.XmlTextReader(appConfigFilePath);
                    // With no resolver, the reader does not fetch external DTDs or entities while
                    // loading the file.
                    xmlReader.XmlResolver = null;
                    xmlDoc.Load(xmlReader);
                }
                finally
                {
                    // The reader is closed even when Load throws; the exception then reaches the
                    // outer catch and the method returns the empty string.
                    if (xmlReader != null)
                        xmlReader.Close();
                }

                System.Xml.XmlElement root = xmlDoc.DocumentElement;
                if (root != null)
                {
                    // Only an appSettings element directly under the root is examined, and only
                    // its children named add.
                    System.Xml.XmlElement appSettings = root["appSettings"];
                    if (appSettings != null)
                    {
                        foreach (System.Xml.XmlNode child in appSettings.ChildNodes)
                        {
                            if (child.Name.Equals("add"))
                            {
                                System.Xml.XmlAttribute att = child.Attributes["key"];
                                // string.Equals here is ordinal and case-sensitive, so "add" and
                                // "BROKER_GUID" must match exactly; "broker_guid" is not found.
                                if (att != null && att.Value.Equals("BROKER_GUID"))
                                {
                                    att = child.Attributes["value"];
                                    if(att != null && !string.IsNullOrEmpty(att.Value))
                                    {
                                        string str = att.Value.Trim();
                                        Guid guid;
                                        // An entry that fails the GUID check is skipped and the
                                        // loop goes on, so a later valid entry can still be
                                        // returned.
                                        if (!string.IsNullOrEmpty(str) &&
                                            ObroVik.Projects.Common.Utilities.TryParseGuid(str, out guid))
                                        {
                                            return str;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return string.Empty;
        }
        /// <summary>
        /// Depth-first search of a project's item tree for the first app.config, matched by name
        /// ignoring case, that carries a valid broker GUID. On success it returns that item and
        /// sets guid; otherwise it returns null with guid empty.
        /// </summary>
        private EnvDTE.ProjectItem SearchForBrokerAppConfig(EnvDTE.ProjectItems projectItems, out string guid)
        {
            guid = string.Empty;
            for (int i = 1; i <= projectItems.Count; i++)
            {
                EnvDTE.ProjectItem projectItem = projectItems.Item(i);
                // An app.config item is never descended into, even when it holds no GUID. Any
                // other item with children is searched recursively, and the first hit ends the
                // whole search.
                if (projectItem.Name.Equals("app.config", StringComparison.InvariantCultureIgnoreCase))
                {
                    string str = GetBrokerGUID(projectItem.FileNames[0]);
                    if(!string.IsNullOrEmpty(str))
                    {
                        guid = str;
                        return projectItem;
                    }
                }
                else
                {
                    if (projectItem.ProjectItems != null)
                    {
                        // The recursive call resets guid, so a miss deeper down leaves it empty
                        // and the loop moves on to the next sibling.
                        projectItem = SearchForBrokerAppConfig(projectItem.ProjectItems, out guid);
                        if (projectItem != null)
                            return projectItem;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Adds an entry to resultList for a qualifying project and recurses into the sub-projects
        /// of folder-kind projects. A null project, or one whose Object is null, adds nothing.
        /// </summary>
        private void SearchForBrokerProjects(EnvDTE.Project project, ArrayList resultList)
        {
            if (project == null)
                return;

            if (project.Object != null)
            {
                if (IsSolutionFolder(project))
                {
                    // Items of a folder-kind project are walked only for their SubProject; items
                    // without one are skipped.
                    for(int i = 1; i <= project.ProjectItems.Count; i++)
                    {
                        EnvDTE.ProjectItem subItem = project.ProjectItems.Item(i);
                        if (subItem.SubProject != null)
                        {
                            SearchForBrokerProjects(subItem.SubProject, resultList);
                        }
                    }
                }
                else if (project.Kind.Equals("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", System.StringComparison.InvariantCultureIgnoreCase) ||//C#
                    project.Kind.Equals("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", System.StringComparison.InvariantCultureIgnoreCase) ||//VB
                    project.Kind.Equals("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", System.StringComparison.InvariantCultureIgnoreCase))//Native
                {
                    // outputType stays -1 unless it is read successfully, so a project whose
                    // settings cannot be read is skipped.
                    int outputType = -1;
                    try
                    {
                        // For the native kind, the active configuration's ConfigurationType is
                        // read by late-bound reflection on project.Object, keyed by
                        // GetProjectConfigurationName. Only a value of 1 is mapped to 0, the same
                        // value managed projects must report through OutputType.
                        if (project.Kind.Equals("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", System.StringComparison.InvariantCultureIgnoreCase))//Native
                        {
                            object configurations = project.Object.GetType().InvokeMember("Configurations",
                                System.Reflection.BindingFlags.GetProperty, null, project.Object, null);
                            object projConfiguration = configurations.GetType().InvokeMember("Item",
                                System.Reflection.BindingFlags.InvokeMethod, null, configurations,
                                new object[] { GetProjectConfigurationName(project)});
                            int configType = (int)projConfiguration.GetType().InvokeMember("ConfigurationType",
                                System.Reflection.BindingFlags.GetProperty, null, projConfiguration, null);
                            if (configType == 1)
                            {
                                outputType = 0;
                            }
                        }
                        else
                        {
                            // The int cast throws if the property is missing or holds another
                            // type, and the catch turns that into a skip.
                            outputType = (int)project.Properties.Item("OutputType").Value;
                        }
                    }
                    catch (Exception) { }
                    // Only projects whose output type resolved to 0 are searched for an
                    // app.config.
                    if (outputType == 0)
                    {
                        if (project.ProjectItems != null)
                        {
                            string guid;
                            EnvDTE.ProjectItem appConfigItem = SearchForBrokerAppConfig(project.ProjectItems, out guid);
                            if (appConfigItem != null)
                            {
                                // Entries take the form "ProjectName: guid", named after the
                                // project that contains the found app.config.
                                resultList.Add(appConfigItem.ContainingProject.Name + ": " + guid);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converter of ADXIELoadBehavior flags to String
    /// </summary>
    [ComVisible(false)]
    public class ADXIELoadBehaviorConvertor : TypeConverter
    {
        #region Converter From/To
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        /// <summary>
        /// Shows the two named values by name and every other value, including combinations, as
        /// "Disconnected".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                //just only one flag at the time
                ADXIELoadBehavior t = (ADXIELoadBehavior)value;
                switch (t)
                {
                    case ADXIELoadBehavior.LoadAtStartup:
                        return "LoadAtStartup";
                    case ADXIELoadBehavior.LoadOnDemand:
                        return "LoadOnDemand";
                    default:
                        return "Disconnected";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Tokens overwrite rather than combine, so the last recognized token wins:
                // "LoadOnDemand;LoadAtStartup" gives LoadAtStartup. Text with no recognized token,
                // such as "Disconnected", returns the value cast from 0.
                ADXIELoadBehavior t = (ADXIELoadBehavior)0;

                string s = (string)value;
                string[] ss = s.Split(';');
                if (ss.Length > 0)
                {
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "LOADATSTARTUP"))
                            t = ADXIELoadBehavior.LoadAtStartup;
                        else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "LOADONDEMAND"))
                            t = ADXIELoadBehavior.LoadOnDemand;
                    }
                }
                return t;
            }
            return base.ConvertFrom(context, culture, value);
        }
        #endregion
        #region Self-Defined List Standard Value Support
        /// <summary>
        /// Returns the list of standard values.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>The collection of standard values.</returns>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Creates the collection
            System.Collections.ArrayList cValues = new ArrayList();
            // Offers the same three choices whose names ConvertTo can produce.
            cValues.Add(ADXIELoadBehavior.LoadAtStartup);
            cValues.Add(ADXIELoadBehavior.LoadOnDemand);
            cValues.Add(ADXIELoadBehavior.Disconnected);
            StandardValuesCollection svcValues = new StandardValuesCollection(cValues);
            return svcValues;
        }
        /// <summary>
        /// Indicates whether or not the method GetStandardValues is supported.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>True if GetStandardValues is supported; otherwise, false.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Unlike the image-index and menu-type converters, the list is offered even when there
            // is no instance.
            return true;
        }
        #endregion // Define list standard values support.
    }
    /// <summary>
    /// Converter of ADXIEToolBarPosition values to String
    /// </summary>
    [ComVisible(false)]
    public class ADXIEToolBarPositionConvertor : TypeConverter
    {
        #region Converter From/To
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                // Any value other than NewRow is shown as "Default".
                ADXIEToolBarPosition t = (ADXIEToolBarPosition)value;
                if (t == ADXIEToolBarPosition.NewRow) return "NewRow";
                return "Default";                
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Starts from the value cast from 0 and switches to NewRow if any token matches
                // NEWROW; all other tokens are ignored. Example: "Default; NewRow" gives NewRow,
                // and "Default" alone gives the value cast from 0.
                ADXIEToolBarPosition t = (ADXIEToolBarPosition)0;

                string s = (string)value;
                string[] ss = s.Split(';');
                if (ss.Length > 0)
                {
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "NEWROW")) t = ADXIEToolBarPosition.NewRow;
                    }
                }
                return t;
            }
            return base.ConvertFrom(context, culture, value);
        }
        #endregion
        #region Self-Defined List Standard Value Support
        /// <summary>
        /// Returns the list of standard values.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>The collection of standard values.</returns>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Creates the collection
            System.Collections.ArrayList cValues = new ArrayList();
            // The two choices match the two texts ConvertTo can produce.
            cValues.Add(ADXIEToolBarPosition.Default);
            cValues.Add(ADXIEToolBarPosition.NewRow);
            StandardValuesCollection svcValues = new StandardValuesCollection(cValues);
            return svcValues;
        }        
        /// <summary>
        /// Indicates whether or not the method GetStandardValues is supported.
        /// </summary>
        /// <param name="context">Represents the current context.</param>
        /// <returns>True if GetStandardValues is supported; otherwise, false.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        #endregion // Define list standard values support.
    }

	/// <summary>
	/// collection converter for Commands property of items and controls in many collections (IE)
	/// </summary>
	[ComVisible(false)]
    public class ADXIEContextMenuCommandCollectionConverter : CollectionConverter
    {
        public ADXIEContextMenuCommandCollectionConverter() : base() { }

        /// <summary>
        /// Same fixed-label pattern, showing "(Items)" for context menu commands.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                if (value is ICollection)
                {
                    return "(Items)";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

	/// <summary>
	/// Converter of ADXIEMenuContexts flags to String
	/// </summary>
	[ComVisible(false)]
    public class ADXIEContextsConvertor : TypeConverter 
	{
		#region Converter From/To
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
			return true;
        }
        /// <summary>
        /// Builds the text from the property's current value, read through
        /// context.PropertyDescriptor on context.Instance rather than from the value argument. The
        /// context must have both set, and the property must return a byte.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(System.String))
			{
				byte t = (byte)context.PropertyDescriptor.GetValue(context.Instance);                
                // Each flag found adds its name plus ';', always in the order Anchor, Controls,
                // Default, Images, TextSelection, Tables.
                string s = ((t & (byte)ADXIEMenuContexts.Anchor) == (byte)ADXIEMenuContexts.Anchor) ? "Anchor;" : "";
                s += ((t & (byte)ADXIEMenuContexts.Controls) == (byte)ADXIEMenuContexts.Controls) ? "Controls;" : "";
                s += ((t & (byte)ADXIEMenuContexts.Default) == (byte)ADXIEMenuContexts.Default) ? "Default;" : "";
                s += ((t & (byte)ADXIEMenuContexts.Images) == (byte)ADXIEMenuContexts.Images) ? "Images;" : "";
                s += ((t & (byte)ADXIEMenuContexts.TextSelection) == (byte)ADXIEMenuContexts.TextSelection) ? "TextSelection;" : "";
                s += ((t & (byte)ADXIEMenuContexts.Tables) == (byte)ADXIEMenuContexts.Tables) ? "Tables;" : "";                
				// Example: if only the Anchor and Images bits are found, s is "Anchor;Images;" and
				// the trailing ';' is removed. When no listed flag is found, the text is "All
				// Contexts".
				if (s.Length > 0)
				{
					if (s[s.Length-1] == ';')
						s = s.Remove(s.Length-1, 1);
				}
				else
					s	= "All Contexts";			
				return s;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
			return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// Each recognized token ORs in its flag. Unrecognized tokens, including "All
				// Contexts", add nothing, so that text parses back to the value cast from 0.
				// Example: "Tables; Anchor" gives Anchor | Tables.
				ADXIEMenuContexts t = (ADXIEMenuContexts)0;
				
				string s = (string)value;
				string[] ss = s.Split(';');
				if (ss.Length > 0)
				{
					for (int i = 0; i < ss.Length; i++)
					{
						if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "Anchor")) t |= ADXIEMenuContexts.Anchor;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "Controls")) t |= ADXIEMenuContexts.Controls;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "Default")) t |= ADXIEMenuContexts.Default;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "Images")) t |= ADXIEMenuContexts.Images;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "Tables")) t |= ADXIEMenuContexts.Tables;
						else if (ObroVik.Design.Globals.CompareOBDELIXStrings(ss[i].Trim(), "TextSelection")) t |= ADXIEMenuContexts.TextSelection;						
					}						
				}				
				// Token order does not matter here, since the flags are combined with OR;
				// ConvertTo restores its own fixed order on display.
				return t;
			}
			return base.ConvertFrom(context, culture, value);
		}
		#endregion
    }
}
