/*
 * Named lifecycle states of an action step, Ready through Finished.
 */
namespace AM.ActionSystem
{
    public enum ActionStepState 
    { 
        Ready, 
        Initializing, 
        Running, 
        Finalizing, 
        Finished 
    }
}
