/*
 * Plays or queues a named animation, looping by default, and can stop it.
 */
using UnityEngine;

public interface ISMAnimationLogicBase 
{
    bool PlayAnimation(string animationName, bool loop = true);
    bool QueueAnimation(string animationName, bool loop = true);
    void StopAnimation();
}
