/*
 * Collects recent log lines and uploads them with the first qualifying error. Logs and warnings
 * are only buffered; any other log type that matches no exclusion is buffered with its stack
 * trace, ends the subscription and triggers one form POST with device, build and account details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Data;
using UnityEngine;
using Utils;
using Utils.GamesService;


public class ErrorSender : MonoBehaviour
{
    /// <summary>
    /// Holds up to 300 timestamped entries, which supply the log field of the report.
    /// </summary>
    private readonly CircularBuffer<string> _log = new CircularBuffer<string>(300);

    private readonly string[] _excludeCondition = {"[EGL]", "Screen position out of view frustum"};

    private readonly string[] _excludeStackTrace =
        {"UnityEngine.UI.InputField.SetDrawRangeToContainCaretPosition"};

    private void Awake()
    {
        Application.logMessageReceived += OnError;
    }

    private void OnError(string condition, string stacktrace, LogType type)
    {
        if (type == LogType.Log || type == LogType.Warning)
        {
            _log.PushBack($"{DateTime.UtcNow:MM-dd HH:mm:ss}: {condition}");
        }
        else
        {
            // A substring match against either exclusion list drops the message entirely, so it is
            // neither buffered nor reported.
            if (_excludeCondition.Any(condition.Contains))
            {
                return;
            }

            if (_excludeStackTrace.Any(stacktrace.Contains))
            {
                return;
            }
            _log.PushBack($"{DateTime.UtcNow:MM-dd HH:mm:ss}: {condition} {stacktrace}");
            // Unsubscribing first allows only one report per instance, and errors raised while
            // sending do not re-enter this handler; later messages are not buffered either.
            Application.logMessageReceived -= OnError;
            SendErrors(condition);
        }
    }

    private void SendErrors(string error)
    {
        var log = CreateLogString();

        var form = new Dictionary<string, string>
        {
            ["version"] = CustomScriptableObject<Settings>.Instance.applicationVersionHACK,
            ["code"] = CustomScriptableObject<Settings>.Instance.bundleVersionCode,
            ["platform"] = ((int) Application.platform).ToString(),
            ["deviceID"] = PlayerPrefs.GetString("device"),
            ["loginType"] = PlayerPrefs.GetInt("loginType").ToString(),
            ["error"] = error,
            ["log"] = log
        };

        // With a null default, playerID is added only when the key has been stored.
        var playerId = PlayerPrefs.GetString("playerId", null);

        if (playerId != null)
        {
            form["playerID"] = playerId;
        }

        var platform = GamesServiceManager.Instance.Platform;

        // Only these two platforms add a games-service user id; other platforms send none.
        switch (platform)
        {
            case GamesServicePlatform.GooglePlayGames:
                form["gpgs"] = GamesServiceManager.Instance.GetUserId();
                break;
            case GamesServicePlatform.GameCenter:
                form["gc"] = GamesServiceManager.Instance.GetUserId();
                break;
        }

        var request = new HTTPRequest(new Uri("https://game-backend.example/UploadClientError"),
            HTTPMethods.Post);

        foreach (var field in form)
        {
            request.AddField(field.Key, field.Value);
        }

        // Sent without a callback, so the response and any upload failure are ignored.
        request.Send();
    }

    private string CreateLogString()
    {
        var log = new StringBuilder();
        foreach (var line in _log)
        {
            log.AppendLine(line);
        }

        return log.ToString();
    }
}
