using UnityEngine;

/// <summary>
/// Plays spin start and stop animations and reports electricity as on only once a spin has run for
/// one second.
/// </summary>
public class jStoneController : LanteRia.Singleton<jStoneController>
{
    private Animator animator;
    private Coroutine electricityRoutine;
    public bool electricityOn { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        electricityOn = false;
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Enabling or disabling clears the flag whatever the spin state.
        electricityOn = false;
    }

    private void OnDisable()
    {
        electricityOn = false;
    }

    public void SpinStart()
    {
        animator.SetTrigger("Start");
        // The coroutine handle is kept so SpinStop can cancel a pending switch-on before the delay
        // ends.
        electricityRoutine = StartCoroutine(DelayAndTurnOnElectricity());
    }

    private System.Collections.IEnumerator DelayAndTurnOnElectricity()
    {
        yield return new WaitForSeconds(1f);
        electricityOn = true;
    }

    public void SpinStop()
    {
        animator.SetTrigger("Stop");
        if (electricityRoutine != null) StopCoroutine(electricityRoutine);
        electricityRoutine = null;
        electricityOn = false;
    }
}
