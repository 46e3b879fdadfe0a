/*
 * Checks two platform hooks on the fresh scene: the window title that SetWindowText.Start sets,
 * and GApi's file chooser. The chooser is expected to return the path in OPEN_FILE_NAME when that
 * file exists, and an empty string when it does not or when the variable is unset.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NUnit.Framework;

public class WindowsTests : SceneTest
{
    [DllImport("user32")]
    static extern IntPtr user32_get_window_title();

    [Test]
    public void TheWindowIsTitled()
    {
        scene.Get<SetWindowText>("SetWindowText").Start();

        Assert.That(Marshal.PtrToStringAnsi(user32_get_window_title()), Is.EqualTo("TS-RJConfigurator V1.04.9"));
    }

    [Test]
    public void TheChosenFirmwareFile()
    {
        // The file is written so the first lookup has an existing path, and it is deleted in
        // finally whatever the asserts do.
        string path = Path.Combine(Path.GetTempPath(), "firmware.bin");
        File.WriteAllText(path, "firmware");
        try
        {
            Environment.SetEnvironmentVariable("OPEN_FILE_NAME", path);
            Assert.That(GApi.Instance.GetOpenFileName("Choose firmware", "bin"), Is.EqualTo(path));

            Environment.SetEnvironmentVariable("OPEN_FILE_NAME", path + ".missing");
            Assert.That(GApi.Instance.GetOpenFileName("Choose firmware", "bin"), Is.Empty);
            Environment.SetEnvironmentVariable("OPEN_FILE_NAME", null);
            Assert.That(GApi.Instance.GetOpenFileName("Choose firmware", "bin"), Is.Empty);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
