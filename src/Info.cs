/*
 * Backs an about box: the constructor fills the version label from the entry assembly, Load sets
 * the application name from resources, and the two link labels and the button start a browser, a
 * mail client or a license program through the shell. Any failure to launch is swallowed.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace DropPrintCS
{
public partial class Info : Form
{
	public Info()
	{
		InitializeComponent();

		label_Version.Text = "v " + MyVersion();
	}

	private void linkLabel_www_LinkClicked(object sender
		, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			string strLink = linkLabel_www.Text;
			if (strLink != null && (strLink.StartsWith("http")
				|| strLink.StartsWith("www")))
			{
				Process.Start(strLink);
			}
		}
		catch
		{
		}
	}

	private static string MyVersion()
	{
		try
		{
			return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(3);
		}
		catch
		{
			return "1.0.0";
		}
	}

	private void linkLabel_Mail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			Process.Start("mailto:support@vendor.example");
		}
		catch
		{
		}
	}

	private void button_Activate_Click(object sender, EventArgs e)
	{
		try
		{
			Process.Start(System.IO.Path.Combine(Environment.CurrentDirectory, "LicMan.exe"));
		}
		catch
		{
		}
	}

	private void Info_Load(object sender, EventArgs e)
	{
		labelAppName.Text = Properties.Resources.AppName;
	}
}
}
