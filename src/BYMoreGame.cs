using UnityEngine;

public class BYMoreGame : MonoBehaviour 
{
    public GameObject showgame;
	// Use this for initialization
	void Start () 
    {
        // Starts hidden whatever its scene state.
        showgame.SetActive(false);
    }
    
    public void ShowGame()
    {
        showgame.SetActive(true);
    }

    public void CloseShow()
    {
        showgame.SetActive(false);
    }


    
    /// <summary>
    /// 返回主页
    /// </summary>
    public void BackMenu()
    {
        FENVEVEX.UIManager.MessageHashDistribute(FENVEVEX.UIButtonType.bt_menu, null);
        // Destroy is deferred to frame end, after the menu message is sent.
        Object.Destroy(this.gameObject);
    }
	
	// Update is called once per frame
	void Update () 
    {
	}
}
