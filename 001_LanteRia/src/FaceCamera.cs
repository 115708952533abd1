/*
 * Drifts the object by Velocity each frame and, after about half a second, steers it toward Target
 * with a pull that grows over time, capping speed at 1200 and destroying the object once it is
 * within 10 units of the target.
 */
using UnityEngine;


public class FaceCamera : MonoBehaviour
{

    float TimePassed;


    GameObject Cam;
    public float SpinSpeed;

    public GameObject Target;

    public Vector3 Velocity;

    public GameObject Sprite;

    public float FadeTime=3f;
    public float MinFade=0.2f;


    // Use this for initialization
    void Start()
    {
        Cam = GameObject.FindWithTag("MainCamera");

    }

    // Update is called once per frame
    void Update()
    {


        // TimePassed is counted in frames at 60 per second, so 30 means half a second of play.
        TimePassed += Time.deltaTime * 60;

        float fade = 1.0f - (TimePassed) / (FadeTime * 60);
        if (fade < MinFade)
        {
            fade = MinFade;
        }



        Sprite.GetComponent<Renderer>().material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);


        { 
            transform.position += Velocity * Time.deltaTime * 14f / 100;
        }

        PullToTarget();



    }


    void FadeIn()
    {


    }


    void PullToTarget()
    {
        if (Target && TimePassed > 30)
        {

            Vector3 Direction = transform.position - Target.transform.position;
            Direction.Normalize();
            // Direction points away from the target, so subtracting pulls toward it; at TimePassed
            // 90 the factor is 1 + 60/60 = 2, taking 28 units off Velocity.
            Velocity -= Direction * 14f * (1 + ((TimePassed - 30) / 60));

            float VelocityMag = Velocity.magnitude;

            if (VelocityMag > 1200f) VelocityMag = 1200f;

            Velocity.Normalize();
            Velocity *= VelocityMag;

            if ((transform.position - Target.transform.position).magnitude < 10f)
            {
                Destroy(gameObject);
            }
        }
    }

}
