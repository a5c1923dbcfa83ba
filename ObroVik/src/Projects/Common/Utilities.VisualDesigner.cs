using System;
using System.Drawing;

namespace ObroVik.Projects.Common
{
	internal static partial class Utilities
	{
		/// <summary>The screen's dots per inch (96 at 100 %), which sizes the designer pane's icons.</summary>
		public static float DPI
		{
			get
			{
				try
				{
					using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
					{
						return graphics.DpiX;
					}
				}
				catch (Exception)
				{
					return 96f;
				}
			}
		}
	}
}
