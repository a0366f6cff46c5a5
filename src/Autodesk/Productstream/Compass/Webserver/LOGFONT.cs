using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Autodesk.Productstream.Compass.Webserver {
	/// <summary>
	/// Win32 LOGFONT as a class, so Font.ToLogFont can fill it. ToString writes the fields comma
	/// separated in declaration order and the string[] constructor reads them back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public class LOGFONT {
		public int lfHeight;
		public int lfWidth;
		public int lfEscapement;
		public int lfOrientation;
		public int lfWeight;
		public byte lfItalic;
		public byte lfUnderline;
		public byte lfStrikeOut;
		public byte lfCharSet;
		public byte lfOutPrecision;
		public byte lfClipPrecision;
		public byte lfQuality;
		public byte lfPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string lfFaceName = string.Empty;

		public LOGFONT() {
		}

		public LOGFONT(string[] values) {
			lfHeight = Convert.ToInt32(values[0]);
			lfWidth = Convert.ToInt32(values[1]);
			lfEscapement = Convert.ToInt32(values[2]);
			lfOrientation = Convert.ToInt32(values[3]);
			lfWeight = Convert.ToInt32(values[4]);
			lfItalic = Convert.ToByte(values[5]);
			lfUnderline = Convert.ToByte(values[6]);
			lfStrikeOut = Convert.ToByte(values[7]);
			lfCharSet = Convert.ToByte(values[8]);
			lfOutPrecision = Convert.ToByte(values[9]);
			lfClipPrecision = Convert.ToByte(values[10]);
			lfQuality = Convert.ToByte(values[11]);
			lfPitchAndFamily = Convert.ToByte(values[12]);
			lfFaceName = values[13];
		}

		/// <summary>
		/// The font this LOGFONT describes; Mono's Font.FromLogFont accepts only its own type.
		/// A negative height is the character height in pixels at 96 dpi.
		/// </summary>
		public Font ToFont() {
			FontStyle style = (lfWeight >= ComInterop.FontDefines.FW_BOLD ? FontStyle.Bold : FontStyle.Regular)
				| (lfItalic != 0 ? FontStyle.Italic : 0) | (lfUnderline != 0 ? FontStyle.Underline : 0)
				| (lfStrikeOut != 0 ? FontStyle.Strikeout : 0);
			float size = Math.Abs(lfHeight) * 72f / 96f;
			return new Font(lfFaceName, size > 0 ? size : 8.25f, style);
		}

		public override string ToString() {
			return string.Join(",", new object[] { lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight,
				lfItalic, lfUnderline, lfStrikeOut, lfCharSet, lfOutPrecision, lfClipPrecision, lfQuality,
				lfPitchAndFamily, lfFaceName });
		}
	}
}
