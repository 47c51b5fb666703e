// ReSharper disable InconsistentNaming

namespace AM.Android
{
	/// <summary>
	/// Members keep the Android permission constant names as written; their order sets the integer
	/// values stored or compared.
	/// </summary>
	public enum Permission
	{
		ACCESS_COARSE_LOCATION,
		ACCESS_FINE_LOCATION,
		ADD_VOICEMAIL,
		BODY_SENSORS,
		CALL_PHONE,
		CAMERA,
		GET_ACCOUNTS,
		PROCESS_OUTGOING_CALLS,
		READ_CALENDAR,
		READ_CALL_LOG,
		READ_CONTACTS,
		READ_EXTERNAL_STORAGE,
		READ_PHONE_STATE,
		READ_SMS,
		RECEIVE_MMS,
		RECEIVE_SMS,
		RECEIVE_WAP_PUSH,
		RECORD_AUDIO,
		SEND_SMS,
		USE_SIP,
		WRITE_CALENDAR,
		WRITE_CALL_LOG,
		WRITE_CONTACTS,
		WRITE_EXTERNAL_STORAGE
	}
}
