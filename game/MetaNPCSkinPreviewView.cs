/*
 * Drives an NPC's animation component from the meta NPC. On each object change it looks up the
 * NPCAnimationLogic on the same game object and, when AutoRefresh is on, applies the selected
 * skin. An interact button plays the tap animation and then queues the calm idle.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;

public class MetaNPCSkinPreviewView : MetaView<MetaNPC>
{
    public bool AutoRefresh { get; set; } = true;
    Button interactButton;
    NPCAnimationLogic npcAnimationLogic;

    override protected void OnObjectChanged()
    {
        base.OnObjectChanged();
        
        npcAnimationLogic = GetComponent<NPCAnimationLogic>();

        if (AutoRefresh)
        {
            SetDefaultSkin();
        }
    }

    public void SetInteractButton(Button b)
    {
        interactButton = b;
        interactButton.onClick.AddListener(PlayTapAnimation);
        // The animation component is looked up here as well, so taps work even before any object
        // change has run.
        npcAnimationLogic = GetComponent<NPCAnimationLogic>();
    }

    public void SetDefaultSkin()
    {
        // Without an animation component on this object, skin changes are ignored.
        if (npcAnimationLogic != null)
        {
            npcAnimationLogic.Skin = GetObject().SelectedSkin.SkinName;
        }
    }
    
    public void SetSkin(MetaNPCSkin skin)
    {
        if (npcAnimationLogic != null)
        {
            npcAnimationLogic.Skin = skin.SkinName;
        }
    }


    public void PlayTapAnimation()
    {
        PlayAnimationAndQueueIdle("tap");
    }

    void PlayAnimationAndQueueIdle(string animationName)
    {
     
        if (npcAnimationLogic == null)
        {
            return;
        }
       
        npcAnimationLogic.PlayAnimation(animationName, false);
        npcAnimationLogic.QueueAnimation("idle_calm", true);
    }
}
