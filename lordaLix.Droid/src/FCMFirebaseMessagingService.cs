/*
 * Receives Firebase Cloud Messaging pushes on Android, turns them into system notifications, and
 * registers the device token with the RNS backend once per user. OnMessageReceived only enqueues
 * into notify_queue. The queue's QueueStateChanged event, wired in the constructor, runs
 * Process_Notification, which dequeues one message and builds the notification. It adds action
 * buttons from the category details that Get_Notify_Cat_Details loads, and calls QueueAvailable
 * whatever the outcome. Get_FCM_Token tracks in preferences which users have registered a token,
 * and LocalNotification reports the outcome of a notification action. State is shared through
 * static AppManager members and the static notificationManager field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;

using Firebase.Messaging;

using Java.Net;
using Java.Security.Cert;
using Java.Security;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.Droid.Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Javax.Net.Ssl;
using Firebase;
using lordaLix.RT.Native.Utils;
using Android.Gms.Extensions;
using System.IO;
using Firebase.Messaging;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.FCMFirebaseMessagingService))]
namespace lordaLix.Droid
{
	/// <summary>
	/// Exported with the MESSAGING_EVENT intent filter so Firebase delivers tokens and messages to
	/// it. The assembly Dependency attribute also lets Xamarin.Forms code resolve it through
	/// DependencyService.
	/// </summary>
	[Service(Exported = true)]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FCMFirebaseMessagingService : FirebaseMessagingService, IFCMToken
	{
		#region Global Variable

		// Key under which the inline-reply RemoteInput built for type "1" actions stores the text
		// the user types.
		public const string KEY_TEXT_REPLY = "key_text_reply";
		#region	Class and Public Variable

		// Separates receipt from display: OnMessageReceived only enqueues here, and the
		// QueueStateChanged handler shows at most one message per call.
		ObservableQueue<RemoteMessage> notify_queue = new ObservableQueue<RemoteMessage>();
		public static bool isapprunning = false;
		#endregion
		#region private Variables
		public Dictionary<string, string> NotificationTarget = new Dictionary<string, string>();
		// Shared across UpdatedbAsync calls, so its Users string keeps growing with each call for
		// the life of this service instance.
		FCMToken_VM fcmToken_VM = new FCMToken_VM();
		private  const string PROJECT_ID = "your-firebase-project-id";
		// Static and reassigned by each method that posts a notification. Process_Notification
		// sets it back to null in its finally block, so it holds a value only just after a method
		// fetches it.
		public static NotificationManager notificationManager;
		// The service can start without the app UI, so when no server is selected the last server
		// is reloaded from the local database before any message needs its base URL.
		public FCMFirebaseMessagingService()
		{
			if (AppManager.SelectedServer == null)
			{
				// Load_LastServer is async void: the constructor returns without waiting, and
				// SelectedServer is set only once the database query completes.
				Load_LastServer();
			}

			// The async lambda is not awaited by the event. Process_Notification catches its own
			// exceptions, so none escape from here.
			notify_queue.QueueStateChanged += async (s, e) =>
			{
				await Process_Notification(s, e);
			};
		}

		// Wires the SQLite, network, preference and key-store managers into AppManager before
		// querying, since LocalDBHelper and later calls use them. Errors are logged and leave
		// SelectedServer unset.
		async void Load_LastServer()
		{
			try
			{
				DSSqliteConnection sqliteConnection = new DSSqliteConnection();
				sqliteConnection.GetSystemConnection();

				AppManager.SetNetwork(new DSNetworkConnection());
				AppManager.SetPrefManager(new DSPreferenceManager());
				AppManager.SetKeyManager(new DSKeyStoreManager());

				ServerInformation_VM objServerInfo = new ServerInformation_VM();
				await LocalDBHelper.ExecuteOnDBAsync(objServerInfo, "FET_DEF_SERVER", null);
				AppManager.SelectedServer = objServerInfo;
			}
			catch (Exception ex)
			{
				AppManager.Timber?.Log(LogSeverity.Error, "AlarmReceiver : Load_LastServer ", ex);
			}
		}

		// Fetches unify_notifcn.json from the selected server's base URL into
		// AppManager.notifdetails. On an empty response or any error, notifdetails keeps its
		// previous value, so the caller may build the notification without action buttons.
		async Task Get_Notify_Cat_Details()
		{
			string strURL = "";
			try
			{
				strURL = Path.Combine(AppManager.SelectedServer.base_url, "unify_notifcn.json");
				var strNotificationDet = await ServiceExecutor.FetchServerDetails(strURL);
				if (!string.IsNullOrEmpty(strNotificationDet))
				{
					// JObject.Parse rejects text that is not a JSON object before it is
					// deserialized.
					AppManager.notifdetails = JsonConvert.DeserializeObject<NotificationDetails_VM>(JObject.Parse(strNotificationDet).ToString());
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("[FCMFirebaseMessagingService.Get_Notify_Cat_Details] Error in Getting Unify_Notifcn.json " + ex.Message);
			}
		}
		
		/// <summary>
		/// Launched whenever we generate a new token
		/// </summary>
		/// <param name="token"></param>
		public override void OnNewToken(string Token)
		{
			// Only caches the refreshed token; registration with RNS happens in Get_FCM_Token, not
			// here.
			base.OnNewToken(Token);
			try
			{
				AppManager.FireBaseToken = Token;
				AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.OnNewToken] FCM token: " + Token);
			}
			catch (Exception ex)
			{
				AppManager.Timber.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.OnNewToken] Exception :", ex);
			}
		}
		#endregion
		#endregion
		#region User Defined Function
		// Appends the current user and a trailing comma to Users, then stores token, server id and
		// user list through the INS_FIRE_TOKEN query. Failures are only logged.
		public async Task UpdatedbAsync()
		{
			try
			{
				fcmToken_VM.Users = fcmToken_VM.Users + AppManager.GetAppManager().GetUserContext().User + ",";
				string query = "INS_FIRE_TOKEN";
				fcmToken_VM.ServerID = AppManager.SelectedServer?.id;
				fcmToken_VM.Token = AppManager.FireBaseToken;
				await LocalDBHelper.ExecuteOnDBAsync(fcmToken_VM, query, null);
				AppManager.FireBaseToken = fcmToken_VM.Token;
			}
			catch (Exception ex)
			{
				AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.UpdatedbAsync] Exception ", ex);
			}
		}

		//Send local Notification

		public async void LocalNotification(string actionLabel,string resultText,string msgno)
		{
			try
			{
				// Shows the outcome of a notification action. The title is resultText and the text
				// reads, for example, "Approve Success For MsgNo 42".
				string notiftext = "";

				// Success or failure follows the shared Service_response flag, not the actionLabel or
				// resultText arguments.
				if (AppManager.Service_response == true)
				{
                    notiftext = actionLabel + " Success For MsgNo " + msgno;
                }
				else
				{
					notiftext = actionLabel + " Failed For MsgNo " + msgno;
                }
               
				string NotifMsg = resultText;
				string NotifText = notiftext;
				NotificationCompat.Builder builder = null;
				// Uses the current Activity both to get the system service and as the builder
				// context, so this relies on an Activity being open.
				var activity = Xamarin.Essentials.Platform.CurrentActivity; // Get the current Activity
				var context = Android.App.Application.Context;
				notificationManager = (NotificationManager)activity.GetSystemService(Context.NotificationService);

				NotificationChannel notificationChannel = null;
				// Channels exist from API 26. The channel id is the numeric resource id rendered
				// as text, while the display name is that resource's string value, and the builder
				// below uses the same numeric text so the ids match.
				if ((int)Build.VERSION.SdkInt >= 26)
				{
					try
					{
						notificationChannel = notificationManager.GetNotificationChannel(Resource.String.default_notification_channel_id.ToString());
						if (notificationChannel == null)
						{
							notificationChannel = new NotificationChannel(Resource.String.default_notification_channel_id.ToString(), GetString(Resource.String.default_notification_channel_id), NotificationImportance.High);
							notificationManager.CreateNotificationChannel(notificationChannel);
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : " + ex);
						AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : ", ex);
					}
				}

                NotificationCompat.BigTextStyle BigStyle = new NotificationCompat.BigTextStyle();
                BigStyle.BigText(NotifText);

                builder = new NotificationCompat.Builder(activity, Resource.String.default_notification_channel_id.ToString())
                                                              .SetSmallIcon(Resource.Drawable.unify_white)
                                                              .SetContentTitle(NotifMsg)
                                                              .SetContentText(NotifText)
                                                              .SetShowWhen(true)
                                                              .SetStyle(BigStyle)
                                                              .SetAutoCancel(true);

                builder.SetChannelId(Resource.String.default_notification_channel_id.ToString());
                // msgno is the notification id, so msgno "42" replaces notification 42 that
                // Process_Notification showed for message 42. A non-numeric msgno throws here and
                // no notification appears.
                notificationManager.Notify(Convert.ToInt32(msgno), builder.Build());
			}
			catch (Exception ex)
			{
				
            }
        }

        // Fetches the current FCM token and registers it with RNS only for users not yet recorded
        // under it. The preference key combines token, RNS app id and server id, such as
        // "tok~app~7~", and its value is a comma-terminated user list such as "u1,u2,".
        public async Task Get_FCM_Token()
		{
			try
			{
				string tokenkey = string.Empty;
				string users = string.Empty;
				NotificationCompat.Builder builder = null;
				var activity = Xamarin.Essentials.Platform.CurrentActivity; // Get the current Activity
				var context = Android.App.Application.Context;
				bool isUserAvilable = false;
				notificationManager = (NotificationManager)activity.GetSystemService(Context.NotificationService);

				NotificationChannel notificationChannel = null;
				if ((int)Build.VERSION.SdkInt >= 26)
				{
					try
					{
						notificationChannel = notificationManager.GetNotificationChannel(Resource.String.default_notification_channel_id.ToString());
						if (notificationChannel == null)
						{
							notificationChannel = new NotificationChannel(Resource.String.default_notification_channel_id.ToString(), GetString(Resource.String.default_notification_channel_id), NotificationImportance.High);
							notificationManager.CreateNotificationChannel(notificationChannel);
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : " + ex);
						AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : ", ex);
					}
				}

				string token = (string)await Firebase.Messaging.FirebaseMessaging.Instance.GetToken();
				AppManager.FireBaseToken = token;
				AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token] Getting FCM Token from FirebaseInstanceId = " + token);
				tokenkey = token + "~" + AppManager.RNS_APP_ID + "~" + AppManager.SelectedServer?.id + "~";

				AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token] RNSKey " + tokenkey);

				// When no user list is stored under the key, the user is written here but
				// isUserAvilable stays false. The registration below therefore still runs and
				// writes the same value again.
				if(AppManager.PrefManager.Get(tokenkey).Equals(""))
				{
					AppManager.PrefManager.AddOrUpdate(tokenkey, AppManager.GetAppManager().GetUserContext().User +",");
					AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token] Adding RNSKey in preference  = " + tokenkey);			
				}
				else
				{					
					AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token]  RNSKey available in preference  = " + tokenkey);
					users = AppManager.PrefManager.Get(tokenkey).ToString();
					AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token]  Users  = " + users);
					if (!string.IsNullOrEmpty(users))
					{
						// Splitting "u1,u2," gives "u1", "u2" and a trailing empty entry, which
						// never matches a non-empty user; the match ignores case.
						string[] usersCheck = users.Split(','); 					
						foreach (string registeredUser in usersCheck)
						{
							if (registeredUser.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
							{
								isUserAvilable = true;
								break;
							}
						}
					}												
				}
				if (isUserAvilable == false)
				{
					// The token's bytes are Base64-encoded and then percent-escaped, so '+', '/'
					// and '=' survive as URL text.
					await RNSHelper.TokenRNS(Uri.EscapeDataString(Convert.ToBase64String(Encoding.Default.GetBytes(token))), AppManager.RNS_APP_ID);
					AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token]  TokenRNS Registration Call for Appid = " + AppManager.RNS_APP_ID);
					// Appends the user to the list read earlier, so "u1," becomes "u1,u3,". If
					// TokenRNS throws, this line is skipped and a later call tries the
					// registration again.
					AppManager.PrefManager.AddOrUpdate(tokenkey, users + AppManager.GetAppManager().GetUserContext().User + ",");
				}
				AppManager.Timber?.Log(LogSeverity.Info, "[FCMFirebaseMessagingService.Get_FCM_Token] FCM Token " + AppManager.FireBaseToken);

				tokenkey = null;
			}
			catch (Exception ex)
			{
				AppManager.Timber.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.Get_FCM_Token] Exception  ", ex);
			}
		}
		// Initialises the default FirebaseApp with the Forms context; failures are logged.
		static void TokenGenerate()
		{
			try
			{
				FirebaseApp.InitializeApp(Xamarin.Forms.Forms.Context); 

			}
			catch (Exception ex)
			{
				AppManager.Timber.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.TokenGenerate] Exception ", ex);
			}
		}

		void TokenDelete()
		{
			try
			{
			}
			catch (Exception ex)
			{
				AppManager.Timber.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.TokenDelete] Exception ", ex);
			}
		}

		/// <summary>
		/// Get the message from the FCM and redirect to Local Notifier
		/// </summary>
		/// <param name="message"></param>
		public override void OnMessageReceived(RemoteMessage message)
		{
			try
			{
				notify_queue.Enqueue(message);
			}
			catch (Exception ex)
			{
				Console.WriteLine("unify FCMFirebaseMessagingService OnMessageReceived Exception : " + ex?.ToString());
				AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.OnMessageReceived] Exception ", ex);

			}
		}
		/// <summary>
		/// Process the Notification message and show.
		/// </summary>
		private async Task Process_Notification(object sender, EventArgs e)
		{
			string notificationData = string.Empty;
			string str_body = string.Empty;
			string str_msgNo = string.Empty;
			string str_title = string.Empty;
			string str_category = string.Empty;
			string str_Targetservice = string.Empty;
			string str_User = string.Empty;
			string str_Targetpage = string.Empty;
			string str_Content = string.Empty;
			string str_Version = string.Empty;
			Random random = new Random();

			JToken data;
			int notify_id = 0;
			NotificationCompat.Builder builder = null;
			Dictionary<string, string> notifyInfo = new Dictionary<string, string>();
			try
			{
				// Uses the service itself as context, unlike LocalNotification, so it does not
				// need an open Activity.
				notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

				NotificationChannel notificationChannel = null;
				if ((int)Build.VERSION.SdkInt >= 26)
				{
					try
					{
						notificationChannel = notificationManager.GetNotificationChannel(Resource.String.default_notification_channel_id.ToString());
						if (notificationChannel == null)
						{
							notificationChannel = new NotificationChannel(Resource.String.default_notification_channel_id.ToString(), GetString(Resource.String.default_notification_channel_id), NotificationImportance.High);
							notificationManager.CreateNotificationChannel(notificationChannel);
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : " + ex);
						AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService. Process_Notification] Default Channel Exception : ", ex);
					}
				}

				#region	 Process Notification
				// Handles at most one message per event. QueueAvailable is called whether the
				// message was shown or skipped, when the queue was empty, and in the catch.
				if (notify_queue.Count > 0)
				{
					RemoteMessage message = notify_queue.Dequeue();
					if (message.Data != null)
					{
						// A missing key sets its variable to null, which the IsNullOrEmpty checks
						// below allow for.
						message.Data.TryGetValue("notification", out notificationData);
						message.Data.TryGetValue("user", out str_User);
						message.Data.TryGetValue("tp", out str_Targetpage);
						message.Data.TryGetValue("ts", out str_Targetservice);
						message.Data.TryGetValue("messageno", out str_msgNo);
						message.Data.TryGetValue("version", out str_Version);

						if (!string.IsNullOrEmpty(str_msgNo))
						{
							int.TryParse(str_msgNo, out notify_id);
						}

						// A missing, non-numeric or zero messageno falls back to a random id from
						// 1 to 998, such as 517, which also becomes the messageno extra. The id
						// serves as both notification id and PendingIntent request code, so a
						// repeated messageno replaces its earlier notification.
						if(notify_id == 0)
						{
							notify_id = random.Next(1, 999);
							str_msgNo = notify_id.ToString();
						}
						
						// Data pushes without a notification JSON entry are dequeued but show
						// nothing.
						if (!string.IsNullOrEmpty(notificationData))
						{
							JObject JNotify = JObject.Parse(notificationData);
							if (JNotify != null)
							{
								JNotify.TryGetValue("body", out data);
								if (data != null)
								{
									str_body = data.ToString();
								}
								// click_action names the action category. When it is set and the
								// category details are not loaded yet, they are fetched and kept
								// in AppManager.notifdetails for later messages.
								JNotify.TryGetValue("click_action", out data);
								if (data != null)
								{
									str_category = data.ToString();
								}

								if (!string.IsNullOrEmpty(str_category) && AppManager.notifdetails == null)
								{
									await Get_Notify_Cat_Details();
								}

								JNotify.TryGetValue("title", out data);
								if (data != null)
								{
									str_title = data.ToString();
								}

								NotificationCompat.BigTextStyle BigStyle = new NotificationCompat.BigTextStyle();
								BigStyle.BigText(str_body);

								var ResultIntent = new Intent(this, typeof(DSNotificationActivity));
								ResultIntent.PutExtra("user", str_User);
								
								if(!string.IsNullOrEmpty(str_Targetpage))
								{
									ResultIntent.PutExtra("TargetPage", str_Targetpage);
								}
								if (!string.IsNullOrEmpty(str_Targetservice))
								{
									ResultIntent.PutExtra("TargetService", str_Targetservice);
								}
								if (!string.IsNullOrEmpty(str_msgNo))
								{
									ResultIntent.PutExtra("messageno", str_msgNo);
								}
								if (!string.IsNullOrEmpty(str_Version))
								{
									ResultIntent.PutExtra("Version", str_Version);
								}
									// Content true marks a tap on the notification body; the
									// action loop below sets it to false for buttons.
									ResultIntent.PutExtra("Content", true);

								// Mutable lets the system add inline reply text to the intent.
								// UpdateCurrent refreshes the extras of a matching earlier
								// PendingIntent with the same request code.
								var ResultPendingIntent = PendingIntent.GetActivity(this, notify_id, ResultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);

								builder = new NotificationCompat.Builder(this, Resource.String.default_notification_channel_id.ToString())
																		  .SetSmallIcon(Resource.Drawable.unify_white)
																		  .SetContentTitle(str_title)
																		  .SetContentText(str_body)
																		  .SetShowWhen(true)
																		  .SetStyle(BigStyle)
																		  .SetAutoCancel(true)
																		  .SetContentIntent(ResultPendingIntent);

								//if action is present
								if (!string.IsNullOrEmpty(str_category))
								{
									try
									{
										// If notifdetails is still null, this throws and the catch
										// below logs it. The notification is still shown, without
										// buttons.
										var actionGroup = AppManager.notifdetails.GetAcngrps(str_category);
										foreach (var objCat in actionGroup.acns)
										{
											NotificationCompat.Action action = null;
											// The same ResultIntent is reused, so each button
											// overwrites ActionId and the other extras. SetAction
											// with the label keeps each button's PendingIntent
											// apart from the others and from the content intent,
											// because Android matches PendingIntents by action as
											// well as request code.
											ResultIntent.PutExtra("ActionId", objCat.id);
											ResultIntent.PutExtra("ActionType", str_category);
											ResultIntent.PutExtra("Content", false);

											// Type "0" is a plain button. Type "1" adds a
											// RemoteInput so the button accepts typed text under
											// KEY_TEXT_REPLY.
											if (objCat.type.Equals("0", StringComparison.OrdinalIgnoreCase))
											{
												ResultIntent.SetAction(objCat.lbl);
												ResultPendingIntent = PendingIntent.GetActivity(this, notify_id, ResultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
												action = new NotificationCompat.Action.Builder(Resource.Drawable.unify_white, objCat.lbl, ResultPendingIntent).Build();
											}
											else if (objCat.type.Equals("1", StringComparison.OrdinalIgnoreCase))
											{
												ResultIntent.SetAction(objCat.lbl);
												ResultPendingIntent = PendingIntent.GetActivity(this, notify_id, ResultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);

												var remoteInput = new AndroidX.Core.App.RemoteInput.Builder(KEY_TEXT_REPLY).SetLabel(objCat.lbl).Build();
												action = new NotificationCompat.Action.Builder(Resource.Drawable.unify_white, objCat.lbl, ResultPendingIntent).AddRemoteInput(remoteInput).Build();
											}
											
											builder.SetOngoing(false);
											builder.AddAction(action);
										}
									}
									catch (Exception ex)
									{
										Console.WriteLine("[FCMFirebaseMessagingService.Process_Notification] failed to get actions for category:" + str_category + " Exception : " + ex);
										AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.Process_Notification] Exception ", ex);
									}
								}

								builder.SetChannelId(Resource.String.default_notification_channel_id.ToString());
								notificationManager.Notify(notify_id, builder.Build());
							}
						}
					}

					notify_queue.QueueAvailable();
				}
				else
					notify_queue.QueueAvailable();

				#endregion
			}

			catch (Exception ex)
			{
				Console.WriteLine("unify FCMFirebaseMessagingService Process_Notification Exception : " + ex?.ToString());
				AppManager.Timber?.Log(LogSeverity.Error, "[FCMFirebaseMessagingService.Process_Notification] Exception ", ex);
				notify_queue.QueueAvailable();
			}
			finally
			{
				notificationManager = null;
			}
		}
		#endregion				
	}
	#region FCMToken_VM
	/// <summary>
	/// Holds the values passed to the INS_FIRE_TOKEN query, and each setter raises a change
	/// notification. ServerID is nullable because SelectedServer may not be loaded.
	/// </summary>
	public class FCMToken_VM : VMBase
	{
		private string _Token = "";
		public string Token
		{
			get
			{
				return _Token;
			}
			set
			{
				_Token = value;
				OnPropertyChanged("Token");
			}
		}
		private string _Users = "";
		public string Users
		{
			get
			{
				return _Users;
			}
			set
			{
				_Users = value;
				OnPropertyChanged("Users");
			}
		}
		private int? _ServerID;
		public int? ServerID
		{
			get
			{
				return _ServerID;
			}
			set
			{
				_ServerID = value;
				OnPropertyChanged("ServerID");
			}
		}


	}
	#endregion
}
