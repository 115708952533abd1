/*
 * Every frame, rotates Eye about Z using the angle between this object's up vector and the
 * direction to the object tagged Player.
 */
using UnityEngine;

public class mLookAtPlayer : MonoBehaviour {

    private GameObject player;
    public GameObject Eye;
    private float Myangle;
    private SimplePixelizer pixShader;
    private CameraManager m_Cam;
	
	void Start () {
        player = GameObject.FindGameObjectWithTag("Player");
        m_Cam = Camera.main.GetComponent<CameraManager>();
	}
	
	void Update () {
        Vector3 v = player.transform.position - transform.position;
        // Vector3.Angle is unsigned, from 0 to 180, so an angle of 90 gives an eye rotation of 0.
        Myangle = Vector3.Angle(v,transform.up);
        if(Eye == null)
        {
            return;
        }
        Eye.transform.rotation = Quaternion.Euler(0, 0, Myangle - 90);
	}
}
