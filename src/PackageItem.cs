using UnityEngine;

public class PackageItem : MonoBehaviour {
     public string  objName;
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}

    void OnDisable()
    {
        // Each disable resets the object's name to objName.
        this.gameObject.name = objName;
    }

    void Recycle()
    {
       PackageManager.RecycleObj(this.gameObject);
    }
}
