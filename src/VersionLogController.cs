/*
 * Writes one build and device report to the Unity log in Awake. It combines the serialized project
 * name, version and build date with a fixed Production build type. It then appends SystemInfo,
 * Application and Screen values, and the texture and render texture formats the device reports as
 * supported. The properties let other code set the three build fields, which only take effect if
 * set before Awake runs.
 */
using System.Linq;
using System.Text;
using System;
using UnityEngine;

public class VersionLogController : MonoBehaviour
{
    [SerializeField]
    private string projectName;

    [SerializeField]
    private string version;

    [SerializeField]
    private string buildDate;


    public string ProjectName
    {
        get { return projectName; }
        set { projectName = value; }
    }

    public string Version
    {
        get { return version; }
        set { version = value; }
    }

    public string BuildDate
    {
        get { return buildDate; }
        set { buildDate = value; }
    }

    /// <summary>
    /// Awake runs once per instance, so the report is logged when the object first activates.
    /// </summary>
    void Awake()
    {
        var log = new StringBuilder();
        // Marker lines bracket the report so it is easy to locate in the log.
        log.AppendLine("<-----------------------BUILD INFO------------------------->");
        log.AppendLine("Project : " + ProjectName);
        log.AppendLine("Build Version : " + Version);
        log.AppendLine("Build Date : " + BuildDate);
        // Always logs Production, whatever the serialized fields hold.
        string buildType = "Production";
        log.AppendLine("Build Type : " + buildType);
        //Access Log Information 
        log.AppendLine("<-----------------------DEVICE INFO------------------------>");
        //Device type
        log.AppendLine(string.Format("Device type : {0}", SystemInfo.deviceType));
        //Os info
        log.AppendLine("Os version : " + SystemInfo.operatingSystem);
        // Unity reports systemMemorySize and graphicsMemorySize in megabytes.
        log.AppendLine(string.Format("System memory size : {0}", SystemInfo.systemMemorySize));
        //Graphic card info
        log.AppendLine("Graphic device name : " + SystemInfo.graphicsDeviceName + " (version " + SystemInfo.graphicsDeviceVersion + ")");
        log.AppendLine(string.Format("Graphic memory size : {0}", SystemInfo.graphicsMemorySize));
        log.AppendLine(string.Format("Graphic max texSize : {0}", SystemInfo.maxTextureSize));
        log.AppendLine(string.Format("Graphic shader level : {0}", SystemInfo.graphicsShaderLevel));
        log.AppendLine(string.Format("Support compute shader : {0}", SystemInfo.supportsComputeShaders));
        //Processor summary
        log.AppendLine(string.Format("Processor count : {0}", SystemInfo.processorCount));
        log.AppendLine(string.Format("Processor type : {0}", SystemInfo.processorType));
        //Graphics summary
        log.AppendLine(string.Format("Support 3d texture : {0}", SystemInfo.supports3DTextures));
        log.AppendLine(string.Format("Support shadow : {0}", SystemInfo.supportsShadows));
        //Screen summary
        log.AppendLine(string.Format("Platform : {0}", Application.platform));
        log.AppendLine(string.Format("Screen size : {0} x {1}", Screen.width, Screen.height));
        // Screen.dpi is 0 when the platform cannot report it.
        log.AppendLine(string.Format("Screen pixel density dpi : {0}", Screen.dpi));
        //Other summary
        log.AppendLine(string.Format("Supports vibration : {0}", SystemInfo.supportsVibration));

        //Texture and render texture information
        log.Append("Texture formats: " + string.Join(" | ", Enum.GetValues(typeof (TextureFormat)).Cast<TextureFormat>().Where(CheckFormat))  );
        // Append adds no newline, so the format line is ended here.
        log.AppendLine();
        log.Append("RenderTexture formats: " + string.Join(" | ", Enum.GetValues(typeof (RenderTextureFormat)).Cast<RenderTextureFormat>().Where(CheckFormat)) );
        log.AppendLine();
        
        log.AppendLine("<---------------------------------------------------------->");
        // Emitting the whole report as a single Debug.Log entry keeps its lines together.
        Debug.Log(log.ToString());
    }

    /// <summary>
    /// Any exception from the support query counts as unsupported, so one failing format cannot
    /// abort Awake and lose the report.
    /// </summary>
    private static bool CheckFormat(TextureFormat format)
    {
        try
        {
            return SystemInfo.SupportsTextureFormat(format);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same guard for render texture formats.
    /// </summary>
    private static bool CheckFormat(RenderTextureFormat format)
    {
        try
        {
            return SystemInfo.SupportsRenderTextureFormat(format);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static string SupportTextureFormat(TextureFormat format)
    {
        return string.Format("{0} | ", format);
    }

    private static string SupportRenderTextureFormat(RenderTextureFormat format)
    {
        return string.Format("{0} | ", format);
    }
}
