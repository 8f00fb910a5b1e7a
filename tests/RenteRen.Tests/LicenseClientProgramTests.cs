/*
 * Runs a licence server and a licence client as two separate processes under mono, then checks the
 * report that the client prints. The server's first output line has to be read before the client
 * starts. The server is killed whether or not the client run succeeds.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class LicenseClientProgramTests
{
    static Process Mono(string exe)
    {
        var info = new ProcessStartInfo("mono", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, exe))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        return Process.Start(info);
    }

    [Fact]
    public void ChecksTheServiceAndReportsItsRefusals()
    {
        Process server = Mono("LicenseServer.exe");
        string output;
        try
        {
            // The server's first output line has to be read before the client is launched, or the
            // client may call the service before it accepts requests.
            server.StandardOutput.ReadLine(); // listening
            Process client = Mono("LicenseClient.exe");
            output = client.StandardOutput.ReadToEnd();
            client.WaitForExit();
        }
        finally
        {
            // The kill sits in the finally block so that a failing client run cannot leave the
            // server process running.
            server.Kill();
        }

        Assert.Contains("PASS json serialize", output);
        Assert.Contains("PASS json deserialize", output);
        Assert.Contains("PASS /health", output);
        Assert.Contains("FAIL /trial/new", output);
        Assert.Contains("FAIL /validate", output);
        // Seven checks with five passes means the two FAIL lines above are the only failures.
        Assert.Contains("REPORT total=7, passed=5", output);
    }
}
