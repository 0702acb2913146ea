/*
 * Shows its own object while a network request runs and hides it afterwards; Click fires the
 * animator's "click" trigger.
 */
using UnityEngine;

public class NetIndicator : MonoBehaviour {
    public Animator ani;

    public void NetStart() {
        gameObject.SetActive(true);
    }
    public void NetEnd() {
        gameObject.SetActive(false);
    }

    public void Click() {
        ani.SetTrigger("click");
    }
}
