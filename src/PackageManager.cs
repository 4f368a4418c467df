using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 对象池: instantiated prefabs kept per game id and handed out again by name. Pooled objects are
/// inactive children of one root object.
/// </summary>
public static class PackageManager
{
    private static Transform m_root;
    private static int m_nGameID = 1;
    private static Dictionary<int, Dictionary<string, List<GameObject>>> m_pools = new Dictionary<int, Dictionary<string, List<GameObject>>>();

    public static void Init()
    {
        m_pools.Clear();
        m_nGameID = 1;
        GameObject root = new GameObject("PackageManager");
        Object.DontDestroyOnLoad(root);
        root.SetActive(false);
        m_root = root.transform;
    }

    public static void SetGameID(int nGameID)
    {
        m_nGameID = nGameID;
    }

    private static List<GameObject> GetList(string name)
    {
        if (!m_pools.ContainsKey(m_nGameID))
        {
            m_pools.Add(m_nGameID, new Dictionary<string, List<GameObject>>());
        }
        if (!m_pools[m_nGameID].ContainsKey(name))
        {
            m_pools[m_nGameID].Add(name, new List<GameObject>());
        }
        return m_pools[m_nGameID][name];
    }

    /// <summary>
    /// Takes a new object into the current game's pool under its name.
    /// </summary>
    public static void InitObj(GameObject obj)
    {
        PackageItem item = obj.GetComponent<PackageItem>();
        if (item == null)
        {
            item = obj.AddComponent<PackageItem>();
        }
        item.objName = obj.name;
        RecycleObj(obj);
    }

    public static void RecycleObj(GameObject obj)
    {
        PackageItem item = obj.GetComponent<PackageItem>();
        string name = item != null ? item.objName : obj.name;
        List<GameObject> list = GetList(name);
        if (!list.Contains(obj))
        {
            list.Add(obj);
        }
        obj.transform.SetParent(m_root, false);
    }

    /// <summary>
    /// A pooled object of that name, taken out of the pool, or null when none is free.
    /// </summary>
    public static RectTransform GetObj(string name)
    {
        List<GameObject> list = GetList(name);
        while (list.Count > 0)
        {
            GameObject obj = list[0];
            list.RemoveAt(0);
            if (obj != null)
            {
                return obj.GetComponent<RectTransform>();
            }
        }
        return null;
    }

    public static void ClearObjs()
    {
        if (!m_pools.ContainsKey(m_nGameID))
        {
            return;
        }
        foreach (List<GameObject> list in m_pools[m_nGameID].Values)
        {
            foreach (GameObject obj in list)
            {
                Object.Destroy(obj);
            }
        }
        m_pools.Remove(m_nGameID);
    }
}
