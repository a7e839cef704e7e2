// Stand-in for the host program: creates the plug-in, answers its formulas over WM_COPYDATA and hands it typed commands.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using PH_Plugin_Net;

public static class Host
{
	const int window = 1;
	delegate int WindowProc(int hwnd, int msg, int wParam, IntPtr lParam);
	static readonly WindowProc procedure = Answer;
	static readonly IntPtr reply = mmap((IntPtr)0x10000000, 4096, 3, 0x22, -1, 0);

	[StructLayout(LayoutKind.Sequential)]
	struct CopyData
	{
		public int dwData;
		public int cbData;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpData;
	}

	[DllImport("user32")]
	static extern int SetWindowLong(int hwnd, int index, WindowProc proc);
	[DllImport("libc")]
	static extern IntPtr mmap(IntPtr addr, nuint length, int prot, int flags, int fd, nint offset);

	static Host()
	{
		NativeLibrary.SetDllImportResolver(typeof(phplugin).Assembly, (name, assembly, path) =>
			name.ToLowerInvariant().StartsWith("user32") ? NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libuser32.so")) : IntPtr.Zero);
		SetWindowLong(window, -4, procedure);
	}

	public static phplugin Start(string id)
	{
		phplugin plugin = new phplugin();
		plugin.PHPI_Init(window, 1, ref id);
		return plugin;
	}

	static int Answer(int hwnd, int msg, int wParam, IntPtr lParam)
	{
		if (msg != 74)
			return 0;
		CopyData data = Marshal.PtrToStructure<CopyData>(lParam);
		Console.WriteLine("formula: " + data.lpData);
		string result = data.lpData.StartsWith("ph_pitrigger(") ? "0" : Evaluate(data.lpData);
		Marshal.StructureToPtr(new CopyData { dwData = data.dwData, cbData = result.Length, lpData = result }, reply, true);
		return (int)reply;
	}

	static string Evaluate(string formula)
	{
		try
		{
			return Convert.ToString(new DataTable { Locale = CultureInfo.InvariantCulture }.Compute(formula, null), CultureInfo.InvariantCulture);
		}
		catch (Exception e)
		{
			return e.Message;
		}
	}

	static void Main(string[] args)
	{
		phplugin plugin = Start(args.Length > 0 ? args[0] : "NET");
		string none = "", ip = "127.0.0.1";
		plugin.PHPI_InitData(ref none);
		Console.WriteLine(plugin.PHPI_GetPIInfo() + " " + plugin.PHPI_GetPIVersion() + " " + plugin.PHPI_SDKVersion());
		plugin.PHPI_Enable();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', 3);
			string word = words.Length > 1 ? words[1] : "", text = words.Length > 2 ? words[2] : "";
			Console.WriteLine(words[0] switch
			{
				"cmd" => plugin.PHPI_Command(int.Parse(word), 0, 0, ref text, ref none),
				"sys" => plugin.PHPI_SysCommand(int.Parse(word), 0, 0, ref text, ref none),
				"web" => plugin.PHPI_WebCmd(ref word, 0, ref none, ref ip, ref text),
				"enable" => plugin.PHPI_Enable(),
				"disable" => plugin.PHPI_Disable(),
				_ => null
			});
			Console.WriteLine("status " + plugin.PHPI_Status());
		}
		plugin.PHPI_Close();
	}
}
