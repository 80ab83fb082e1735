using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Class which gets serialized/deserialized so that all clients can download event info, including custom events.
    /// </summary>
    public class EventInfo
    {
        // Events start at 0. Add 6 hours per event.
        public int eventId;
        // Set to opt-in for a custom event
        public string customImageUrl;
        private Texture2D image;
        public Level map;
        public GameType gameType;

        /// <summary>
        /// Set locally after the fetch, as time left until the next 6-hour slot starts.
        /// </summary>
        public System.TimeSpan timeRemaining;

        public int maxCoins = 50;

        private bool isCustomEvent;
        public bool IsCustomEvent() { return isCustomEvent; }

        public void SetCustom() { isCustomEvent = true; }

        public static EventInfo FromJson(string json)
        {
            return JsonUtility.FromJson<EventInfo>(json);
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this, true);
        }

        public Texture2D GetImage()
        {
            return image;
        }

        public void SetImage(Texture2D img)
        {
            image = img;
        }
    }

    [SerializeField]
    private Texture2D defaultEventImage;
    [SerializeField]
    private Texture2D[] map1EventImages;

    // !!!! Make sure possibleMaps and possibleGameTypes are in the intended random order before you enable a new event. Taking the elements at {0} of both will always
    // result in a Blitz solo. So the 1st variety element just needs to be a Blitz solo.
    // DO not change these after they are 'running'. To do that you have to update the version on the server and redeploy.
    [HideInInspector]
    public EventInfo currentEventInfo;
    private Level[] possibleMaps = {
        Level.BLITZ
    };
    private GameType[] possibleGameTypes = {
        GameType.SOLO,
        GameType.DUO,
        GameType.SQUAD
    };


    private const int hoursPerEvent = 6;
    private const int weekendBonusCoins = 25;
    public delegate void EventInfoDelegate(EventInfo info);
    private DateTime startReferenceUTC = new DateTime(2018, 7, 19, 5, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// The event id and ".json" are appended, so event 12 reads from event12.json.
    /// </summary>
    const string eventsUrl = "https://events.example/DinosRoyale/events/event";

    private Texture2D customImage;
    private static EventManager _instance;

    public static EventManager Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        _instance = this;
    }

    public void FetchCurrentEventInfo(EventInfoDelegate callback)
    {
        StartCoroutine(fetchCurrentEventInfo(callback));
    }

    /// <summary>
    /// Event id and time left are worked out before the download, so the time the download took is
    /// subtracted afterwards.
    /// </summary>
    private IEnumerator fetchCurrentEventInfo(EventInfoDelegate callback)
    {
        DateTime fetchStartTime = DateTime.UtcNow;
        int eventId;
        TimeSpan remainingTime = EventTimeRemaining(out eventId);

        string url = eventsUrl + eventId + ".json";

        using (WWW www = new WWW(url))
        {
            yield return www;
            if (www.error != null)
            {
                Util.LogFormat("did not get the event json file at {0}", url);
                // On a network error, as when the JSON parses to null, the callback gets null.
                callback(null);
            }
            else
            {
                DateTime fetchendTime = DateTime.UtcNow;
                TimeSpan fetchTime = fetchendTime - fetchStartTime;
                // How long the download took.
                Util.LogFormat("Fetch took {0} seconds", fetchTime.TotalSeconds);
                remainingTime = remainingTime - fetchTime;

                // fetch file
                EventInfo info = EventInfo.FromJson(www.text);
                if (info != null)
                {
                    // Any event read from the server counts as custom.
                    info.SetCustom();
                    info.eventId = eventId;

                    // Don't callback until after we get the image
                    StartCoroutine(ResolveCustomImage(info, () =>
                    {
                        if (info.GetImage() == null)
                        {
                            // With no custom image loaded, a built-in image is picked by map and
                            // game type.
                            GetEventImage(info);
                        }
                        info.timeRemaining = remainingTime;
                        this.currentEventInfo = info;
                        callback(info);
                    }));
                }
                else
                {
                    callback(null);
                }
            }
        }
    }

    /// <summary>
    /// Builds an event from its id alone, so every client that seeds the same way gets the same map
    /// and mode.
    /// </summary>
    private EventInfo GenerateEvent(int forEventId)
    {
        // Which event id we are in, created after the start reference date

        DateTime start = startReferenceUTC + new TimeSpan(hoursPerEvent * forEventId + 3, 0, 0);
        DayOfWeek day;
        day = start.DayOfWeek;
        bool isWeekend;
        if (day == DayOfWeek.Saturday || day == DayOfWeek.Sunday)
        {
            isWeekend = true;
        } else
        {
            isWeekend = false;
        }

        List<Level> levelList = new List<Level>();
        List<GameType> gameModeList = new List<GameType>();

        // Don't include the first map, that is the default for when we add another new map
        for (int i = 1; i < possibleMaps.Length; i++)
        {
            levelList.Add(possibleMaps[i]);
        }

        for (int i = 1; i < possibleGameTypes.Length; i++)
        {
            gameModeList.Add(possibleGameTypes[i]);
        }

        // Subtract first, for when we add new maps. 
        UnityEngine.Random.InitState(forEventId / possibleMaps.Length);
        Util.Shuffle(levelList);
        // Add the first map back at the "end" of the internal map list, if we don't do this then the level list can't have 0 as the level at the 'zero-eth' place.
        levelList.Insert(0, possibleMaps[0]);
        Level level = levelList[forEventId % levelList.Count];

        // Subtract first, for when we add new gametypes. 
        UnityEngine.Random.InitState(forEventId / possibleGameTypes.Length);
        Util.Shuffle(gameModeList);
        // Add the first gametype back at the "end" of the internal gamemode list, if we don't do this then the gamemode list can't have 0 as the GM at the 'zero-eth' place.
        gameModeList.Insert(0, possibleGameTypes[0]);
        GameType gameType = gameModeList[forEventId % gameModeList.Count];
        // A drawn squad becomes solo or duo at even odds, using the random state seeded above.
        if (gameType == GameType.SQUAD)
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                gameType = GameType.SOLO;
            } else
            {
                gameType = GameType.DUO;
            }
        }
        EventInfo ev = new EventInfo();
        ev.eventId = forEventId;
        ev.gameType = gameType;
        ev.map = level;
        if (isWeekend)
        {
            // Weekend slots pay 50 + 25 = 75 coins at most.
            ev.maxCoins += weekendBonusCoins;
        }
        GetEventImage(ev);
        return ev;
    }

    private void GetEventImage(EventInfo forInfo)
    {
        Texture2D[] eventImages = null;
        switch (forInfo.map)
        {
            case Level.BLITZ:
                eventImages = map1EventImages;
                break;
        }

        if (eventImages != null)
        {
            // Game type is used as an image index; when out of range the map's first image is
            // used, and when the map has none, the default.
            if ((int)forInfo.gameType < eventImages.Length)
            {
                forInfo.SetImage(eventImages[(int)forInfo.gameType]);
                return;
            }
            else if (eventImages.Length > 0)
            {
                forInfo.SetImage(eventImages[0]);
                return;
            }
        }
        forInfo.SetImage(defaultEventImage);
    }

    IEnumerator ResolveCustomImage(EventInfo forInfo, System.Action done)
    {
        using (WWW www = new WWW(forInfo.customImageUrl))
        {
            yield return www;

            // A failed download still reaches done, with a null image, so the caller can choose a
            // fallback.
            Texture2D image = www.texture;
            if (image != null)
            {
                customImage = image;
                // A negative bias picks sharper mip levels for the downloaded image.
                customImage.mipMapBias = -0.5f;
                forInfo.SetImage(customImage);
                if (done != null)
                {
                    done();
                }
                yield break;
            }

            forInfo.SetImage(null);

            if (done != null)
            {
                done();
            }
        }
    }

    private TimeSpan EventTimeRemaining(out int eventId)
    {
        // The current time comes from UnbiasedTime instead of the device clock.
        DateTime now = UnbiasedTime.Instance.Now();
        DateTime utcTime = now.ToUniversalTime();
        TimeSpan ts = utcTime - startReferenceUTC;
        // Whole 6-hour slots since the reference; 13 hours after gives id 2.
        eventId = Mathf.FloorToInt((float)ts.TotalHours / hoursPerEvent);
        if (eventId < 0)
        {
            // Times before the reference give a negative id, which is flipped to positive here.
            eventId = -eventId;
        }
        // With id 2 the next slot starts 18 hours after the reference, so 5 hours remain at 13
        // hours.
        DateTime nextEventStart = startReferenceUTC + new TimeSpan((eventId + 1) * hoursPerEvent, 0, 0);
        return nextEventStart - utcTime;
    }

    public void DoNotifications()
    {
        Notifications.RegisterForNotifications();
        // Old notifications are cancelled before new ones are set, so repeat calls leave no
        // duplicates.
        Notifications.CancelAllNotifications();
        Notifications.SetUpReturnNotifications();
        int eventId;
        // Minutes are rounded up so the alert fires at or just after the next event starts.
        Notifications.SetLocalNotification(Localizer.String("gr_463"), Mathf.CeilToInt((float)EventTimeRemaining(out eventId).TotalMinutes), true);
    }
}
