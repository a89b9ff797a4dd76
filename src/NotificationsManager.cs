/*
 * Schedules Android local reminder notifications and wires DevToDev push callbacks through a
 * single scene-wide manager. Awake keeps only the first instance and turns push on, so Start runs
 * Init. Init cancels and clears every pending notification, resets the id counter and schedules a
 * fixed set of localized reminders, choosing one by the user's subscription state. Each delay
 * comes from getFutureTimeFromNow and each id from addNotification's counter. OnUnfinishedModel
 * can add one extra reminder, and resuming the app clears notifications already shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Area730.Notifications;

public class NotificationsManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake; any later copy destroys its own GameObject and leaves this
	/// unchanged.
	/// </summary>
	static NotificationsManager instance = null;
	/// <summary>
	/// Limits OnUnfinishedModel to one reminder for the life of this object; Init does not reset
	/// it.
	/// </summary>
	bool unfinishedModelNotificationAdded = false;
	/// <summary>
	/// Init resets this to 0 right after cancelling everything, so ids restart at 1 without
	/// colliding with live notifications.
	/// </summary>
	int lastNotificationId = 0;
	bool isPushNotificationsEnabled;

	public static NotificationsManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		if( null != instance )
		{
			Debug.Log( "Only one instance of NotificationsManager is allowed!" );
			GameObject.Destroy( this.gameObject );
			return;
		}

		instance = this;

		isPushNotificationsEnabled = true;
		DevToDev.PushManager.PushNotificationsEnabled = true;
	}
	/// <summary>
	/// Runs on resume (paused is false) and removes shown notifications; scheduled ones are left
	/// pending.
	/// </summary>
	void OnApplicationPause( bool paused ){
		if (!paused) {
			AndroidNotifications.clearAll ();
		}
	}
	// Use this for initialization
	void Start () {
		if (isPushNotificationsEnabled) {
			Init ();
		}
	}

	public bool IsPushEnabled()
	{
		return isPushNotificationsEnabled;
	}

	public void RequestPushNotificationsPermission( string title="DON'T MISS ANOTHER\nFREE GIFT!" , 
		string description="allow push notifications\nso we can let you know\nwhen a free gift\nis available" ){


		if (isPushNotificationsEnabled) {
			return;
		}
	}

	void enablePushNotifications(){		
		isPushNotificationsEnabled = true;

		DevToDev.PushManager.PushReceived = PushReceived;
		DevToDev.PushManager.PushOpened = PushOpened;
		DevToDev.PushManager.PushTokenFailed = PushTokenFailed;
		DevToDev.PushManager.PushTokenReceived = PushTokenReceived;

		PlayerPrefs.SetInt("pushNotificationsEnabled",1);
		DevToDev.PushManager.PushNotificationsEnabled = true;
	}
		
	public void PushReceived(IDictionary<string, string> pushAdditionalData)
	{
		Debug.Log ("PushReceived: " + pushAdditionalData);
	}

	public void PushOpened(DevToDev.PushMessage pushMessage, DevToDev.ActionButton actionButton)
	{
		Debug.Log ("PushOpened: "+pushMessage.ActionString);
	}
	public void PushTokenFailed(string error)
	{
		Debug.Log ("PushTokenFailed: "+error);
	}
	public void PushTokenReceived(string pushToken)
	{
		Debug.Log ("PushTokenReceived: "+pushToken);
	}
	public void Init(){

		lastNotificationId = 0;

		// Cancelling first means a repeated Init replaces the reminders instead of stacking
		// duplicates.
		AndroidNotifications.cancelAll ();
		AndroidNotifications.clearAll ();

		addNotification ( getFutureTimeFromNow(1 , 12) , LocalizationManager.Get("What a a blast! your daily gift is here, quickly grab it before it's gone.") );

		if (UserData.GetInstance().IsSubscribed()){ 
			// subscribed

			addNotification ( getFutureTimeFromNow (14 , 16) , LocalizationManager.Get( "Found you! that's great, You got to see all to cool new models we've added." ) ); 

		}else{
			// not subscribed

			addNotification ( getFutureTimeFromNow (30 , 16) , LocalizationManager.Get( "OMG, there you are! we've missed you. There are so many cool things to paint." ) ); 
		}
		addNotification ( getFutureTimeFromNow(7 , 11) , LocalizationManager.Get("Woo-hoo, fresh batch of models are here! Check them out.") );
	}
	public void OnUnfinishedModel(){
		if (!isPushNotificationsEnabled) {
			return;
		}
		if (!unfinishedModelNotificationAdded) {
			unfinishedModelNotificationAdded = true;
			// Fires three calendar days from now at 17:00.
			addNotification ( getFutureTimeFromNow (3 , 17 ) , LocalizationManager.Get( "Oops, looks like you forgot to finish a model. paint it and add it to your island.") );  
		}
	}
	/// <summary>
	/// Pre-increments, so the first id after Init is 1; the id used is returned.
	/// </summary>
	int addNotification( TimeSpan ts , string text ){

		lastNotificationId++;

		NotificationBuilder builder = new NotificationBuilder (lastNotificationId, GameManager.GetInstance ().AppName, text);
		builder.setTicker (GameManager.GetInstance ().AppName);
		builder.setDelay(ts);
		AndroidNotifications.scheduleNotification ( builder.build() ); 

		return lastNotificationId;
	}
	TimeSpan getFutureTimeFromNow( int days2Add , int atHour ){

		// Adds calendar days, then keeps only the date and sets the hour. For example, at 20:00
		// with (1, 12) the target is tomorrow at 12:00:00, which is a 16-hour delay.
		DateTime futureDate = DateTime.Now.AddDays(days2Add);

		DateTime date = new DateTime ( futureDate.Year ,  futureDate.Month , futureDate.Day , atHour , 0 , 0 );

		// With days2Add of 0 and an hour already past, the result is negative.
		return date.Subtract(System.DateTime.Now);
	}

}
