using UnityEngine;

public class Windturbine : MonoBehaviour
{
    private float angle;
    private float speed;
    // Start is called before the first frame update
    void Start()
    {
        // Random start angle and speed (75–86 °/s) keep several turbines out of step.
        angle = Random.Range(0f, 120f);
        speed = Random.Range(75f,86f);
    }

    // Update is called once per frame
    void Update()
    {
        this.transform.localEulerAngles = new Vector3(0f,0f,angle);
        angle += Time.deltaTime*speed;
    }
}
