/*
 * Saves a PNG screenshot to the user's Pictures folder under a second-resolution timestamp, then
 * shows the full path on the status console.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class Screenshot : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        var time = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var png =
            Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create)
            +"/Zigfrak_"+time+".png"
            ;
        Application.CaptureScreenshot(png);
        StatusConsole.Write("Saved screenshot: "+png, Color.green);
    }
}
