using UnityEngine;

public class EquipToken : MonoBehaviour
{
    public bool ForceOpenTest;
    public Animator anim;

    private bool opened;

    public void OnTokenClick()
    {
        if (opened || (!ForceOpenTest && !UIRoot.inputsEnabled))
            return;

        opened = true;
        if (anim != null)
            anim.SetTrigger("open");
    }
}
