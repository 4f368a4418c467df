/*
 * Hooks the app's Unity events into the scripting layer and appends every Unity log message to
 * outLog.txt under persistentDataPath. The file is deleted at Start, so each run begins a fresh
 * file. The Escape key is sent to the scripts as a menu-back event, and a short list of lines can
 * be drawn on screen in red.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class Main : MonoBehaviour
{
    const bool logMode = true;
    const bool printMode = false;

    string outpath;
    
    void OnPayResponse(string data)
    {
        UnityToLua.CallMethod("Game", "OnPayResponse", data);
    }

    static List<string> mLines = new List<string>();
    /// <summary>
    /// Joins the arguments with ", " into one line. While playing, it keeps the list at no more
    /// than 21 lines by dropping the oldest.
    /// </summary>
    static void Log(params object[] objs)
    {
        string text = "";
        for (int i = 0; i < objs.Length; ++i)
        {
            if (i == 0)
            {
                text += objs[i].ToString();
            }
            else
            {
                text = text + ", " + objs[i].ToString();
            }
        }
        if (Application.isPlaying)
        {
            if (mLines.Count > 20) mLines.RemoveAt(0);
            mLines.Add(text);
        }
    }

    static List<string> mWriteTxt = new List<string>();
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Only queues the message. Update writes it to the file.
        mWriteTxt.Add(logString);
    }
    void Start()
    {
        outpath = Application.persistentDataPath + "/outLog.txt";

        if (File.Exists(outpath))
        {
            File.Delete(outpath);
        }
    }
    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }
    void OnApplicationPause(bool bPause)
    {
        if (bPause)
        {
            Debug.Log("游戏暂停 一切停止");
            UnityToLua.CallMethod("Game", "OnPause");
        }
        else
        {
            Debug.Log("游戏开始  万物生机");
            UnityToLua.CallMethod("Game", "OnResume");
        }
    }

   
 

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            UnityToLua.CallLua("OnMenuBack");
        }
        if (mWriteTxt.Count > 0)
        {
            // Iterates over a copy, so entries can be removed from mWriteTxt inside the loop. Each
            // line reopens the file in append mode with UTF-8 encoding.
            string[] aryLines = mWriteTxt.ToArray();
            foreach (string line in aryLines)
            {
                using (StreamWriter writer = new StreamWriter(outpath, true, Encoding.UTF8))
                {
                    writer.WriteLine(line);
                }
                mWriteTxt.Remove(line);
            }
            
        }
    }

    void OnGUI()
    {
        GUI.color = Color.red;

        for (int i = 0; i < mLines.Count; i++)
        {
            GUILayout.Label(mLines[i]);
        }
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }
}
