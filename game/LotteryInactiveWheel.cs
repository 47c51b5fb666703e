/*
 * Shows the inactive state of the lottery wheel, with one message object chosen by the reason, or
 * hides the whole wheel.
 */
using UnityEngine;
using Utils;

public class LotteryInactiveWheel : MonoBehaviour
{
	public enum Reason
	{
		Renewing,
		ConnectionError,
		UsedAllAttempts
	}

	public GameObject RenewTimeObject;
	public GameObject ConnectionErrorObject;
	public GameObject NoMoreAttemptsObjects;

	/// <summary>
	/// Each reason activates exactly its own object and deactivates the other two, then the wheel
	/// itself is shown.
	/// </summary>
	public void Enable(Reason reason)
	{
		Helpers.SetActive(RenewTimeObject, reason == Reason.Renewing);
		Helpers.SetActive(ConnectionErrorObject, reason == Reason.ConnectionError);
		Helpers.SetActive(NoMoreAttemptsObjects, reason == Reason.UsedAllAttempts);
		Helpers.SetActive(gameObject, true);
	}

	public void Disable()
	{
		Helpers.SetActive(gameObject, false);
	}
}
