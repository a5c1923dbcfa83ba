using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Reflection;
using ObroVik.IE;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The toolbox takes a component's bitmap from its OBDELIXToolBoxItem attribute, which picks
	/// the icon named for the running Visual Studio version ("X-11.bmp" for VS 11, 12 and 14,
	/// else "X.bmp"; the placeholders tell them apart by their pixel format).
	/// </summary>
	public class ToolboxIconTests
	{
		/// <summary>The part of the IDE's DTE that the attribute reads.</summary>
		public class VisualStudio
		{
			public VisualStudio(string version) { RegistryRoot = @"Software\Microsoft\VisualStudio\" + version; }
			public string RegistryRoot { get; private set; }
		}

		static readonly FieldInfo Dte = typeof(OBDELIXToolBoxItemAttribute).GetField("_DTE", BindingFlags.NonPublic | BindingFlags.Static);

		static PixelFormat IconFor(object dte)
		{
			Dte.SetValue(null, dte);
			var attribute = (ToolboxBitmapAttribute)Attribute.GetCustomAttribute(typeof(ADXIECommandBar), typeof(ToolboxBitmapAttribute));
			return attribute.GetImage(typeof(ADXIECommandBar)).PixelFormat;
		}

		[Fact]
		public void ToolboxShowsTheIconOfTheRunningVersion()
		{
			try
			{
				Dte.SetValue(null, new VisualStudio("14.0"));
				Bitmap bitmap = new ToolboxItem(typeof(ADXIECommandBar)).Bitmap;
				Assert.Equal(PixelFormat.Format32bppRgb, bitmap.PixelFormat);

				Assert.Equal(PixelFormat.Format32bppRgb, IconFor(new VisualStudio("11.0")));
				Assert.Equal(PixelFormat.Format24bppRgb, IconFor(new VisualStudio("10.0")));
				Assert.Equal(PixelFormat.Format24bppRgb, IconFor(null));
			}
			finally
			{
				Dte.SetValue(null, null);
			}
		}
	}
}
