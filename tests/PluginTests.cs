/*
 * Drives the plug-in through the stub host: each test starts a fresh instance with Host.Start,
 * then checks its status, the strings PHPI_Command returns and formulas the host prints, and the
 * HTML page PHPI_WebCmd returns.
 */
using System;
using System.IO;
using PH_Plugin_Net;
using Xunit;

public class PluginTests
{
	[Fact]
	public void EnableAndDisableSetTheStatus()
	{
		phplugin plugin = Host.Start("TEST");
		plugin.PHPI_Enable();
		Assert.Equal(1, plugin.PHPI_Status());
		plugin.PHPI_Disable();
		Assert.Equal(0, plugin.PHPI_Status());
	}

	[Theory]
	[InlineData(1, "hello", "Messagebox Displayed.", "")]
	[InlineData(2, "1+2*3", "7", "formula: 1+2*3")]
	[InlineData(3, "", "0", "formula: ph_pitrigger('TEST',1,1,0,0,0,'','')")]
	[InlineData(9, "1+2", "", "")]
	public void CommandReturnsItsResult(int command, string data, string expected, string printed)
	{
		// Output is captured because the host's Answer prints each formula it receives; an empty
		// printed value matches any output.
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		string none = "";
		Assert.Equal(expected, Host.Start("TEST").PHPI_Command(command, 0, 0, ref data, ref none));
		Assert.Contains(printed, output.ToString());
	}

	/// <summary>
	/// Each page must hold the request HTML-encoded and the host's encoded result, such as True for
	/// 1&lt;2.
	/// </summary>
	[Theory]
	[InlineData("formula", "1<2", "<p>1&lt;2</p>", "<p>True</p>")]
	[InlineData("formula", "'a<b'", "<p>&#39;a&lt;b&#39;</p>", "<p>a&lt;b</p>")]
	[InlineData("<b>", "", "&lt;b&gt; <h2>is not supported.", "")]
	public void WebPageHoldsTheEncodedRequest(string action, string parms, string first, string second)
	{
		string none = "", ip = "127.0.0.1";
		string page = Host.Start("TEST").PHPI_WebCmd(ref action, 0, ref none, ref ip, ref parms);
		Assert.Contains(first, page);
		Assert.Contains(second, page);
	}
}
