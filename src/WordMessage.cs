/*
 * Shows queued messages one at a time. ShowMes appends, and Update starts Show when items wait and
 * none is showing. Show displays the head for three seconds and clears it, then hides the group
 * only if nothing waits, so back-to-back messages don't flicker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WordMessage : MonoBehaviour
{

    public UnityEngine.UI.Text showText;
    public CanvasGroup CG;
    // Use this for initialization
    void Start()
    {

    }
    List<string> messages = new List<string>();
    bool finish =true;
    // Update is called once per frame
    void Update()
    {
        if (messages.Count>0 && finish)
        {
            finish =false;
            StartCoroutine(Show( messages[0]));
        }
    }
    public void ShowMes(string str)
    {
        messages.Add(str);
    }
    IEnumerator Show(string str)  
    {
        showText.text = str;
        messages.RemoveAt(0);
        CG.alpha = 1;
        yield return new WaitForSeconds(3);
        showText.text = string.Empty;
        yield return new WaitForSeconds(0.1f);
        if (messages.Count <= 0)
            CG.alpha = 0;
        finish = true;
    }
}
