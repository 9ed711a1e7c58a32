/*
 * Spins the attached object at a per-second rate and defines a serializable record of world
 * fields.
 */
using UnityEngine;

public class RotateScript : MonoBehaviour
{

    public Vector3 rot;
    // Update is called once per frame
    void Update()
    {
        // Scaling by deltaTime makes rot degrees per second, independent of frame rate.
        transform.Rotate(new Vector3(rot.x,rot.y,rot.z) * Time.deltaTime);
    }
}

[System.Serializable]
public class WorldData
{
    public Transform tr;
    public int pcount;
    public string wid;
    public string wname;
    public WorldData(string _wid,string _wname, int _pcount,Transform _tr)
    {
        wid = _wid;
        wname = _wname;
        pcount = _pcount;
        tr = _tr;
    }
}
