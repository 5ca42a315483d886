using System.IO;
using UnityEngine;

public class MilkScreenshot : MonoBehaviour
{
    /// <summary>
    /// Runs from the Inspector's context menu. The file goes to a folder named after the product
    /// under Documents, at native resolution.
    /// </summary>
    [ContextMenu("Capture!")]
    public void Capture()
    {
        // Get path to the product's folder inside MyDocuments folder
        string dirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + Application.productName + "/";

        // Get screenshot filename
        string filename = Application.productName + "-" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ".png";
        // Culture-formatted dates and times can contain characters the platform rejects in file
        // names. Each one is replaced with '-'.
        char[] oldChars = Path.GetInvalidFileNameChars();
        foreach (char c in oldChars)
            filename = filename.Replace(c, '-');

        // Ensure the folder exists
        Directory.CreateDirectory(dirPath);

        // Take screenshot and save
        ScreenCapture.CaptureScreenshot(dirPath+filename, 1);
    }
}
