/*
 * Starts the bundled Java runtime on the packaged client jars for the current user. It resolves a
 * data directory (an environment variable override, otherwise local application data), checks that
 * the runtime and main jar exist, and then either writes a self-test report or builds a quoted
 * Java command line and launches it. Any exception ends in an error message box.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class Program {
    /// <summary>
    /// Wraps a value in double quotes and escapes inner quotes with a backslash, doubling the
    /// backslashes before a quote or the closing quote, so paths with spaces stay one Java argument.
    /// </summary>
    private static string Quote(String value) {
        // The regex doubles each backslash run that sits before a quote or the string end, then
        // every quote gets a backslash; for example C:\a b\ becomes "C:\a b\\", so the closing
        // quote is not escaped.
        return "\"" + Regex.Replace(value, "(\\\\*)(\"|$)", "$1$1$2").Replace("\"", "\\\"") + "\"";
    }

    [STAThread]
    private static void Main(String[] args) {
        try {
            // Since studio is true here, the ternaries below choose the Studio report name and
            // com.pelletro.Main.
            Boolean studio = true;
            String launcherDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String dataDirectory = Environment.GetEnvironmentVariable("TUMBRIKI_DATA_DIR");
            if (String.IsNullOrEmpty(dataDirectory))
                dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tumbriki");
            // This turns a relative override into an absolute path, resolved against the current
            // directory, before it reaches Java.
            dataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(dataDirectory);
            // The self-test report below is written into this logs folder.
            Directory.CreateDirectory(Path.Combine(dataDirectory, "logs"));

            String java = Path.Combine(launcherDirectory, "runtime", "bin", "javaw.exe");
            String appDirectory = Path.Combine(launcherDirectory, "app");
            if (!File.Exists(java) || !File.Exists(Path.Combine(appDirectory, "tumbriki-client.jar")))
                throw new IOException("La instalacion no esta completa. Vuelve a instalar Tumbriki. / Installation incomplete. Please reinstall Tumbriki.");
            // The self-test path returns before Java is started.
            if (Array.IndexOf(args, "--self-test") >= 0) {
                String report = Path.Combine(dataDirectory, "logs", studio ? "studio-launcher-self-test.txt" : "game-launcher-self-test.txt");
                File.WriteAllText(report, "LAUNCHER_READY\n" + (studio ? "Studio" : "Game") + "\n" + java + "\n" + dataDirectory);
                return;
            }

            // Any UI language other than Spanish falls back to English.
            String language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es" ? "es" : "en";
            String arguments = "-Dtumbriki.public=true " + Quote("-Dtumbriki.dataDir=" + dataDirectory)
                + " " + Quote("-Duser.dir=" + dataDirectory)
                + " -Dtumbriki.language=" + language
                + " -cp " + Quote(Path.Combine(appDirectory, "*")) + " "
                + (studio ? "com.pelletro.Main" : "com.pelletro.platform.PortalMain --profile " + Quote(Path.Combine(appDirectory, "public-client.properties")));

            ProcessStartInfo start = new ProcessStartInfo(java, arguments);
            start.WorkingDirectory = dataDirectory;
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            // The launcher does not wait for Java and exits right away.
            Process.Start(start);
        } catch (Exception exception) {
            MessageBox.Show(exception.Message, "Tumbriki", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
