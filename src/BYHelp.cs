using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 帮助界面类
/// </summary>
public class BYHelp : MonoBehaviour {
    /// <summary>
    /// ToggleGroup字段
    /// </summary>
    public ToggleGroup TG;
    /// <summary>
    /// 各个界面的字段
    /// </summary>
    public GameObject[] objs;
    /// <summary>
    /// Start is called just before any of the Update methods is called the first time.
    /// </summary>
    void Start () {
	
	}
	/// <summary>
    /// 界面Toggle切换
    /// </summary>
    /// <param name="id"></param>
	public void GameToggeChange(int id)
	{
		// Only the page at index id stays active. An id outside 0 to objs.Length - 1 leaves every
		// page hidden.
		for (int i=0;i<objs.Length;i++)
		{
			
			if (i==id)
			{
				objs[i].SetActive(true);
			}
			else
			{
				objs[i].SetActive(false);
			}
		}

	}
    /// <summary>
    /// 返回
    /// </summary>
	public void Back()
	{
		// Returns to the main menu, then removes this panel.
		FENVEVEX.UIManager.MessageHashDistribute (FENVEVEX.UIButtonType.bt_menu, null);
		Destroy(gameObject);
	}
	// Update is called once per frame
	void Update () {
	
	}
}
