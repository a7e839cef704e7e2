/*
 * Implements a plugin that a host application loads and drives through the IPHPlugin calls.
 * PHPI_Init must come first, because it stores the host window handle, plugin index and ID that
 * later calls rely on. PHPI_Enable and PHPI_Disable set a status flag that PHPI_Status reports.
 * Commands and web actions that need a formula evaluated call ph_formula. It sends the text to the
 * host window as a WM_COPYDATA message and reads the reply back into the shared cds field.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
namespace PH_Plugin_Net
{
	public interface IPHPlugin
	{
		short PHPI_Init(int hPH, short iI, ref string sID);
		double PHPI_SDKVersion();
		string PHPI_GetPIVersion();
		string PHPI_GetPIInfo();
		Int16 PHPI_Enable();
		Int16 PHPI_Disable();
		Int16 PHPI_Status();
		Int16 PHPI_InitData(ref string sData);
		Int16 PHPI_Close();
		string PHPI_Command(int lCmd, int lData1, int lData2, ref string sData1, ref string sData2);
		string PHPI_SysCommand(int lCmd, int lData1, int lData2, ref string sData1, ref string sData2);
		string PHPI_WebCmd(ref string sAction, Int16 iAuth, ref string sB64Auth, ref string sIP, ref string sParms);
	}

	public class phplugin : IPHPlugin
	{
		private int hPwrHome;
		private short iIndex;
		private string sPHID;
		/// <summary>
		/// Set to 0 by Init and Disable, and to 1 by Enable.
		/// </summary>
		private short iStatus;
		/// <summary>
		/// Reused by every ph_formula call, so after a call it holds the last reply or request.
		/// </summary>
		private PHConstants.COPYDATASTRUCT cds;
		public phplugin()
		{

		}
		public short PHPI_Init(int hPH, short iI, ref string sID)
		{
			hPwrHome = hPH;
			iIndex = iI;
			sPHID = sID;
			iStatus = 0;
			return 0;
		}

		public double PHPI_SDKVersion()
		{
			return 1.2;
		}

		public string PHPI_GetPIVersion()
		{
			return "1.1";
		}

		public string PHPI_GetPIInfo()
		{
			return "PowerHome Plugin .Net Skeleton Project";
		}

		public Int16 PHPI_Enable()
		{
			iStatus = 1;
			return 0;
		}

		public Int16 PHPI_Disable()
		{
			iStatus = 0;
			return 0;
		}

		public Int16 PHPI_Status()
		{
			return iStatus;
		}

		public Int16 PHPI_InitData(ref string sData)
		{
			return 0;
		}
		public Int16 PHPI_Close()
		{
			return 0;
		}

		public string PHPI_Command(int lCmd, int lData1, int lData2, ref string sData1, ref string sData2)
		{
			string result;
			// Command 1 shows sData1 in a message box of type 1 (OK/Cancel). Command 2 evaluates
			// sData1 as a type-1000 formula. Command 3 evaluates a trigger formula built from this
			// plugin's ID. Any other value returns an empty string.
			if (lCmd == 1)
			{
				PHConstants.MessageBox(0, sData1, "PH Msg", 1);
				return "Messagebox Displayed.";
			}
			else if (lCmd == 2)
			{
				return ph_formula(ref sData1, 1000);
			}
			else if (lCmd == 3)
			{
				// For example, with an ID of X the formula is ph_pitrigger('X',1,1,0,0,0,'','').
				result = "ph_pitrigger('" + sPHID + "',1,1,0,0,0,'','')";
				return ph_formula(ref result, 1000);
			}
			else
				return "";
		}
		
		public string PHPI_SysCommand(int lCmd, int lData1, int lData2, ref string sData1, ref string sData2)
		{
			return "";
		}

		public string PHPI_WebCmd(ref string sAction, Int16 iAuth, ref string sB64Auth, ref string sIP, ref string sParms)
		{
			// Only "formula" evaluates sParms, and both the input and its result are HTML-encoded
			// before going into the page.
			if (sAction == "formula")
			{
				return "<html><head><title>PowerHome Plugin Skeleton</title></head>" +
						"<body><h2>The result of your PowerHome formula: </h2>" +
						"<p>" + WebUtility.HtmlEncode(sParms) + "</p>" +
						"<h2>Is:</h2>" +
						"<p>" + WebUtility.HtmlEncode(ph_formula(ref sParms, 1000)) + "</p>" +
						"</body></html>";
			}
			else
				return "<html><head><title>PowerHome Plugin Skeleton</title></head>" +
						"<body><h2>Action: </h2>" + WebUtility.HtmlEncode(sAction) +
						" <h2>is not supported.</h2>" +
						"</body></html>";
		}

		private string ph_formula(ref string sFormula, int lType)
		{
			// PowerHome IPC using Windows messages (74 = WM_COPYDATA)
			cds.dwData = lType;
			// cbData is the string's character count; the LPStr attribute marshals lpData as an
			// ANSI string pointer.
			cds.cbData = sFormula.Length;
			cds.lpData = sFormula;	// Can pass a string "as-is"	
			// wParam carries iIndex. A nonzero return is read as a pointer to a reply structure
			// and copied over cds. A zero return leaves cds as sent, so the formula text itself
			// comes back.
			int lpReturn = PHConstants.SendMessage(hPwrHome, 74, iIndex, ref cds); 
			if (lpReturn != 0)
			{
				cds =(PHConstants.COPYDATASTRUCT)Marshal.PtrToStructure((IntPtr)lpReturn, typeof(PHConstants.COPYDATASTRUCT));
			}
			return cds.lpData;
		}

		private string f_fixquotes(string sData)
		{
			sData = sData.Replace("'", "~h7E~h27");
			return sData;
		}
	}

	class PHConstants
	{
		/// <summary>
		/// Sequential layout keeps the field order dwData, cbData, lpData that WM_COPYDATA expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public int dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

		/// <summary>
		/// Values follow MessageBox return codes: Ok is 1, each later name adds one up to Continue
		/// at 11, and Timeout is set apart at 32000.
		/// </summary>
		public enum MessageBoxResult : uint
		{
			Ok = 1,
			Cancel,
			Abort,
			Retry,
			Ignore,
			Yes,
			No,
			Close,
			Help,
			TryAgain,
			Continue,
			Timeout = 32000
		}

		[DllImport("user32.dll")]
		public static extern int SendMessage(int hwnd, int msg, int wParam, ref COPYDATASTRUCT lParam);

		[DllImport("Kernel32.dll")]
		public static extern void RtlMoveMemory(ref int dest, int src, int size);
		[DllImport("Kernel32.dll")]
		public static extern void RtlMoveMemory(ref string dest, int src, int size);
		[DllImport("User32.dll")]
		public static extern int MessageBox(int h, string m, string c, int type);
	}
}
