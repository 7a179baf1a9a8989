// Stand-in for bsupd.exe, the patch tool that the patcher writes beside itself and starts.
// "OLD NEW PATCH" goes to Debian's bspatch (package bsdiff), which cannot patch a file onto itself,
// so it writes beside NEW and then replaces it; "-f -d -s SRC PATCH OUT" goes to xdelta3.
using System.Diagnostics;
using System.IO;
using System.Linq;

static class Bsupd
{
	static int Main(string[] args)
	{
		if (args.Length > 0 && args[0].StartsWith("-"))
			return Run("xdelta3", args);
		if (args.Length != 3)
			return Run("bspatch", args);
		string tmp = args[1] + ".bsupd.tmp";
		int rc = Run("bspatch", new[] { args[0], tmp, args[2] });
		if (rc == 0)
		{
			File.Delete(args[1]);
			File.Move(tmp, args[1]);
		}
		else
			File.Delete(tmp);
		return rc;
	}

	static int Run(string tool, string[] args)
	{
		ProcessStartInfo psi = new ProcessStartInfo(tool, string.Join(" ", args.Select(a => "\"" + a + "\"")));
		psi.UseShellExecute = false;
		using (Process p = Process.Start(psi))
		{
			p.WaitForExit();
			return p.ExitCode;
		}
	}
}
