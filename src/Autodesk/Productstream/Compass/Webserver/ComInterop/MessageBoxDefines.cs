/*
 * Message box style flags; where names match Win32 MB_ constants the values agree. Buttons use the
 * low digit, icons 0x10 to 0x40 and default buttons steps of 0x100, so MB_YESNO | MB_ICONQUESTION
 * gives 0x24.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum MessageBoxDefines
	{
		MB_ABORTRETRYIGNORE	= 0x00000002,
		MB_OK				= 0x00000000,
		MB_OKCANCEL			= 0x00000001,
		MB_RETRYCANCEL		= 0x00000005,
		MB_YESNO			= 0x00000004,
		MB_YESNOCANCEL		= 0x00000003,
		MB_ICONEXCLAMATION	= 0x00000030,
		MB_ICONWARNING		= 0x00000030,
		MB_ICONASTERISK		= 0x00000040,
		MB_ICONINFORMATION	= 0x00000040,
		MB_ICONQUESTION		= 0x00000020,
		MB_ICONHAND			= 0x00000010,
		MB_ICONERROR		= 0x00000010,
		MB_ICONSTOP			= 0x00000010,
		MB_DEFBUTTON1		= 0x00000000,
		MB_DEFBUTTON2		= 0x00000100,
		MB_DEFBUTTON3		= 0x00000200,
		MB_DEFBUTTON4		= 0x00000300,
		MB_TASKMODAL		= 0x00002000,
		/// <summary>
		/// Sits above every other group, so it can be ORed with any of them.
		/// </summary>
		MBI_RETRY			= 0x00010000
	};
}
