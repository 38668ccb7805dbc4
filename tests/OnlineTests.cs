using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using I2.Loc;
using LandeTor;
using Parse;
using Parse.Internal;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The online jobs through OnlineManager, SaveLoadManager's level lists and the account popups, with
/// the Parse stand-in's store in each test's data folder. Each test runs on a scheduler of its own:
/// the continuations the game hangs on the online calls (which on a device run on Parse's threads)
/// run on the test's thread at the end of each frame, in order, so every run is the same.
/// </summary>
public class OnlineTests : GameTest
{
    /// <summary>
    /// There is one scheduler per test instance, and xUnit makes a new instance for each test, so
    /// no queued task carries over between tests.
    /// </summary>
    private readonly FrameScheduler _scheduler = new FrameScheduler();

    public OnlineTests()
    {
        // From here on, each host step also runs, in order, every continuation queued since the
        // last step.
        Host.Stepped += _scheduler.RunQueued;
    }

    public override void Dispose()
    {
        // Host is static, so the handler is removed first. If it were left on, the next test's
        // steps would still drain this scheduler.
        Host.Stepped -= _scheduler.RunQueued;
        base.Dispose();
    }

    /// <summary>
    /// Keeps tasks in a queue until RunQueued runs them on the caller's thread. A task runs inline
    /// only on the thread that called Run.
    /// </summary>
    private sealed class FrameScheduler : TaskScheduler
    {
        private readonly Queue<Task> _queue = new Queue<Task>();
        /// <summary>
        /// The test's thread, the only one allowed to run a task inline. It stays null until Run is
        /// called.
        /// </summary>
        private Thread _thread;

        public void Run(Action body)
        {
            // Must be set before RunSynchronously, which first tries TryExecuteTaskInline. With
            // _thread unset, the body would be queued instead, and this thread would wait on a
            // queue that nothing drains.
            _thread = Thread.CurrentThread;
            Task task = new Task(body);
            // Running the body as a task of this scheduler makes it TaskScheduler.Current inside.
            // ContinueWith calls without a scheduler argument, in the body and in the game code it
            // reaches, then queue here rather than on the thread pool.
            task.RunSynchronously(this);
            // Rethrows the body's own exception rather than an AggregateException, so a failed
            // assertion fails the test with its own message.
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loops until the queue is empty, so tasks queued by the ones it runs also run in this
        /// same step. Each task is dequeued under the lock but executed outside it, so other
        /// threads can still queue meanwhile.
        /// </summary>
        public void RunQueued()
        {
            while (true)
            {
                Task next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    next = _queue.Dequeue();
                }
                // A continuation that throws faults its own task, which nobody reads: the fault is
                // kept with the exceptions of the game's callbacks.
                if (TryExecuteTask(next) && next.IsFaulted)
                {
                    Host.Exceptions.Add(next.Exception.InnerException);
                }
            }
        }

        /// <summary>
        /// Called from whatever thread schedules the task, hence the lock shared with RunQueued.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            lock (_queue)
            {
                _queue.Enqueue(task);
            }
        }

        /// <summary>
        /// Off the test's thread this refuses, so the task waits in the queue for the next host
        /// step instead of running where it was scheduled.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == _thread && TryExecuteTask(task);
        }

        /// <summary>
        /// Returns a copy taken under the lock, for tools that list the pending tasks.
        /// </summary>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_queue)
            {
                return _queue.ToArray();
            }
        }
    }

    /// <summary>
    /// Every test body goes through here, so its asserts run on the scheduler's thread and their
    /// failures come out of this call.
    /// </summary>
    private void Run(Action body)
    {
        _scheduler.Run(body);
    }

    private static SaveLoadManager Save
    {
        get { return AbstractSingleton<SaveLoadManager>.Instance; }
    }

    private static OnlineManager Online
    {
        get { return SingletonPrefab<OnlineManager>.Instance; }
    }

    /// <summary>The code manager stands in the first scene; the managers come when first asked for.</summary>
    private static void StartGame()
    {
        new GameObject("CodeManager").AddComponent<CodeManager>();
        Assert.True(Host.RunUntil(() => Online.IsReadVersion() == OnlineManager.RequestResult.Successful, 1f));
    }

    /// <summary>A story puzzle copied to the workshop and published by whoever is logged in (a new
    /// temporary account when nobody is).</summary>
    private static LevelInfo Publish(int storyIndex)
    {
        // Each call makes a new copy, so publishing the same story index twice gives two published
        // puzzles, each with its own GUID.
        LevelListApp story = (LevelListApp)Save.GetLevelList(new LevelListID(LevelType.Story));
        LevelInfo level = Save.DuplicateUserLevel(story.GetLevelData(storyIndex));
        // Null until the upload's callback answers, then whether it succeeded. The wait ends on
        // any answer, so a refused upload fails the next assert instead.
        bool? published = null;
        Online.UploadUserLevelInfo(level, ok => published = ok);
        Assert.True(Host.RunUntil(() => published.HasValue, 1f));
        Assert.True(published.Value);
        return level;
    }

    private static LevelInfo[] Load(LevelListID list, int count)
    {
        // GetLevels returns the slots at once and fills them as queries return. Slots past the
        // list's end can be null, which the wait skips, and a slot may end Failed rather than
        // Loaded.
        LevelInfo[] levels = Save.GetLevels(list, 0, count);
        Assert.True(Host.RunUntil(() => levels.All(l => l == null || l.IsLoaded != LevelInfo.LoadState.Loading), 5f));
        return levels;
    }

    private static string[] Loaded(LevelInfo[] levels)
    {
        // Keeps list order and drops null and Failed slots. Asking for three when two exist
        // therefore gives the two that loaded.
        return levels.Where(l => l != null && l.IsLoaded == LevelInfo.LoadState.Loaded).Select(l => l.GUID).ToArray();
    }

    /// <summary>The popup of that name, once it shows.</summary>
    private static GameObject Showing(string name)
    {
        // RunUntil counts host seconds. After the popup appears, half a second more is run before
        // it is looked up again and returned.
        Assert.True(Host.RunUntil(() => Host.Find(name) != null, 2f));
        Host.Run(0.5f);
        return Host.Find(name);
    }

    /// <summary>Taps the button once it shows (the settings show log-out once the account is made).</summary>
    private static void TapOnceShown(string name)
    {
        Assert.True(Host.RunUntil(() => Host.Find(name) != null, 2f));
        Host.Tap(name);
        Host.Frames(2);
    }

    /// <summary>Taps the field and types into the keyboard it opens.</summary>
    private static void TypeInto(string field, string text)
    {
        Host.Tap(field);
        // Two frames after the tap let the keyboard open before the text is typed.
        Host.Frames(2);
        Host.Type(text);
        Host.Frames(2);
    }

    /// <summary>Fills the sign-up popup and taps Done; the popup that stays open (a refused entry)
    /// is returned, null once it closed.</summary>
    private static GameObject FillSignUp(string username, string password)
    {
        GameObject popup = Showing("KamiCreateAccountPopup");
        TypeInto("_fieldUser", username);
        TypeInto("_fieldPassword", password);
        TypeInto("_fieldPasswordReentry", password);
        return Done(popup);
    }

    private static GameObject FillLogIn(string username, string password)
    {
        GameObject popup = Showing("KamiPopupLogin");
        TypeInto("_fieldUser", username);
        TypeInto("_fieldPassword", password);
        return Done(popup);
    }

    private static GameObject Done(GameObject popup)
    {
        // The Done button's object is named after its localized label, so the lookup follows the
        // current language. Unity's null check is true once the popup is destroyed, so null means
        // the popup closed within one second.
        Host.Tap("Button " + ScriptLocalization.Get("_POPB_DONE"));
        return Host.RunUntil(() => popup == null, 1f) ? null : popup;
    }

    private static string Shown(GameObject popup, string label)
    {
        // First throws when no label of that name lies under the popup, which fails the test.
        GameObject text = popup.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.gameObject).First(g => g.name == label);
        return text.activeSelf ? text.GetComponent<TextMeshProUGUI>().text : null;
    }

    /// <summary>The server's side (its admin tools and triggers): a value set on a published puzzle.</summary>
    private static void SetOnServer(string levelId, string key, object value)
    {
        // CreateWithoutData refers to the stored puzzle by its id, so only the key set here is
        // written.
        ParseObject level = ParseObject.CreateWithoutData("Level", levelId);
        level[key] = value;
        Assert.True(level.SaveAsync().IsCompletedSuccessfully);
    }

    [Fact]
    public void PuzzlePublishedByOnePlayerIsFoundByAnotherInNewest()
    {
        Run(() =>
        {
            StartGame();
            LevelInfo first = Publish(0);
            string firstPlayer = ParseUser.CurrentUser.ObjectId;
            // Logging out makes the next Publish create a second temporary account.
            ParseUser.LogOutAsync();
            Publish(1);
            string secondPlayer = ParseUser.CurrentUser.ObjectId;

            // Three slots are asked for but only two puzzles exist, so only the first two are
            // compared.
            LevelInfo[] newest = Load(new LevelListID(LevelType.OnlineLatest), 3);

            Assert.NotEqual(firstPlayer, secondPlayer);
            Assert.Equal(2, Save.GetTotal(new LevelListID(LevelType.OnlineLatest)));
            // The list is newest first, so the second player's puzzle leads.
            Assert.Equal(new[] { secondPlayer, firstPlayer }, newest.Take(2).Select(l => l.UserGUID));
            // The loaded copy carries the first puzzle's tiles unchanged.
            Assert.Equal(first.Tiles, newest[1].Tiles);
            Assert.Empty(Host.Exceptions);
        });
    }

    // A competition's screen lists the puzzles published in that competition only.
    [Fact]
    public void ACompetitionsListHoldsItsOwnPuzzles()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Publish(1);
            // The list is newest first, so ids[1] is the puzzle from Publish(0).
            string[] ids = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 2));
            SetOnServer(ids[1], "Competition", "spring");
            // The filter the competition's list is asked with: the competition's name under the
            // key competition.
            SObject competition = new SObject();
            competition.AddString("competition", "spring");

            // Only the puzzle tagged on the server is listed. The other one, with no Competition
            // value, is left out.
            Assert.Equal(new[] { ids[1] }, Loaded(Load(new LevelListID(LevelType.OnlineLatest, competition), 2)));

            // Its code joins the competition, and a puzzle published then is in its list at once.
            ParseObject spring = new ParseObject("Competition");
            spring["Name"] = "spring";
            spring["Active"] = true;
            spring["HomeName"] = "Spring";
            spring["TitleName"] = "Spring";
            spring["Subtitle"] = "";
            Assert.True(spring.SaveAsync().IsCompletedSuccessfully);
            CodeManager.Instance.TypedCode("comp?spring");
            // GetInCompeition turns true once the typed code has taken effect, within one second
            // of host time.
            Assert.True(Host.RunUntil(() => CodeManager.Instance.GetInCompeition(), 1f));
            Publish(2);
            // Of three slots, two load: the tagged puzzle and the one published while in the
            // competition. Publish(1)'s puzzle stays out.
            Assert.Equal(2, Loaded(Load(new LevelListID(LevelType.OnlineLatest, competition), 3)).Length);
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void PopularOrdersPuzzlesByFavourites()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Publish(1);
            Publish(2);
            LevelInfo[] newest = Load(new LevelListID(LevelType.OnlineLatest), 3);
            // newest[2] is favourited and then unfavourited, so its count returns to zero while
            // newest[1] keeps one star. The popular order must therefore follow the count, not the
            // publishing order.
            Save.SetIsFavourite(newest[1], true, true);
            Save.SetIsFavourite(newest[2], true, true);
            Save.SetIsFavourite(newest[2], false, true);

            LevelInfo[] popular = Load(new LevelListID(LevelType.OnlinePopular), 3);

            Assert.Equal(newest[1].GUID, popular[0].GUID);
            Assert.Equal(new[] { 1, 0, 0 }, popular.Select(l => l.NumStars));
            Assert.Empty(Host.Exceptions);
        });
    }

    /// <summary>The public puzzles shown on the explore screen's current page.</summary>
    private static string[] ShownOnExplore()
    {
        // One second of host time lets the page fill before its buttons are read. Only buttons
        // that hold a puzzle count.
        Host.Run(1f);
        PageView page = UnityEngine.Object.FindObjectOfType<UserLevelsScreen>().GetComponentInChildren<PagesLayout>().GetCurrentPageView();
        return page.GetComponentsInChildren<LevelSelectButton>().Where(b => b.LevelInfo != null).Select(b => b.LevelInfo.GUID).ToArray();
    }

    [Fact]
    public void ExploreOpensAtPopularAndItsTabSwitchesToNewest()
    {
        Run(() =>
        {
            LaunchToMenu();
            Publish(0);
            Publish(1);
            LevelInfo[] newest = Load(new LevelListID(LevelType.OnlineLatest), 2);
            // Favouriting the older puzzle makes the popular order differ from the newest order,
            // so the two asserts below tell the tabs apart.
            Save.SetIsFavourite(newest[1], true, true);

            OpenFromMenu<UserLevelsScreen>(4, "ButtonUserLevelsParent");
            string[] popular = ShownOnExplore();
            Host.Tap("OnlineNewestTab");

            Assert.Equal(new[] { newest[1].GUID, newest[0].GUID }, popular);
            Assert.Equal(new[] { newest[0].GUID, newest[1].GUID }, ShownOnExplore());
            // Without favourites, their tab says so.
            Save.SetIsFavourite(newest[1], false, true);
            Host.Tap("FavouritesTab");
            Host.Frames(2);
            Assert.NotNull(Host.Find("_noFavouritesMessage"));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void TheBuildersPublishedTabListsThePlayersPublishedPuzzle()
    {
        Run(() =>
        {
            LaunchToMenu();
            // Published first. OpenBuilder does not log out, so the player who opens the builder
            // is the puzzle's publisher.
            Publish(0);
            string published = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 1))[0];
            OpenBuilder();

            Host.Tap("PublishedTab");
            Host.Run(2f);

            // Every button in the scene is read, not only the current page, so exactly one puzzle
            // means nothing else is listed.
            string[] shown = UnityEngine.Object.FindObjectsOfType<LevelSelectButton>().Where(b => b.LevelInfo != null).Select(b => b.LevelInfo.GUID).ToArray();
            Assert.Equal(new[] { published }, shown);
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void FavouriteAndFollowShowInTheirLists()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            string maker = ParseUser.CurrentUser.ObjectId;
            // A second account publishes next, so newest[1], the older puzzle, is the maker's.
            ParseUser.LogOutAsync();
            Publish(1);
            LevelInfo[] newest = Load(new LevelListID(LevelType.OnlineLatest), 2);

            Save.SetIsFavourite(newest[1], true, true);
            // Follows the maker, who is the user of newest[1].
            Save.SetIsFollowingUser(newest[1].UserGUID, true);
            LevelInfo[] favourites = Load(new LevelListID(LevelType.Favourites), 2);

            Assert.Equal(new[] { newest[1].GUID }, Loaded(favourites));
            Save.SetIsFavourite(newest[0], true, true);
            // Both favourites now load. They are compared sorted because the favourites list's
            // order is not under test here.
            Assert.Equal(newest.Select(l => l.GUID).OrderBy(g => g), Loaded(Load(new LevelListID(LevelType.Favourites), 2)).OrderBy(g => g));
            Assert.Equal(new[] { maker }, Save.GetFollowedUsers(0, 10));
            // The one followed player published one puzzle, and the following list counts one.
            Assert.Equal(1, Save.GetTotal(new LevelListID(LevelType.Following)));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void ProfileListsThatPlayersPuzzlesAndADeletedOneLeavesIt()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Publish(1);
            // Kept before logging out, for its id and username.
            ParseUser maker = ParseUser.CurrentUser;
            LevelInfo[] own = Load(new LevelListID(LevelType.OnlineLatest), 2);
            bool? deleted = null;
            // own[0] is the newer puzzle, from Publish(1). It is deleted while its maker is still
            // logged in.
            Online.DeletePublishedLevel(own[0].GUID, ok => deleted = ok);
            Assert.True(Host.RunUntil(() => deleted.HasValue, 1f));
            ParseUser.LogOutAsync();
            Publish(2);

            // The profile loads asynchronously, and its LevelID names the list of that player's
            // puzzles.
            OnlineUserCache profile = Online.GetOnlineUser(maker.ObjectId, false);
            Assert.True(Host.RunUntil(() => profile.IsLoaded != OnlineUserCache.LoadState.Loading, 1f));
            LevelInfo[] puzzles = Load(profile.LevelID, 3);
            // A player the server no longer knows has no puzzles to load.
            Assert.Empty(Loaded(Load(Online.GetOnlineUser("nobody", false).LevelID, 1)));

            Assert.True(deleted.Value);
            Assert.Equal(maker.Username, profile.GetName());
            // Only the maker's puzzle that was not deleted is on the profile. The other account's
            // puzzle from Publish(2) is not.
            Assert.Equal(new[] { own[1].GUID }, Loaded(puzzles));
            // The deletion also took the puzzle out of the newest list, leaving own[1] and
            // Publish(2)'s puzzle.
            Assert.Equal(2, Loaded(Load(new LevelListID(LevelType.OnlineLatest), 3)).Length);
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void SignUpLogOutAndLogInFromTheSettingsAndAWrongPasswordIsRefused()
    {
        Run(() =>
        {
            LaunchToMenu();
            Host.Tap("_settingsButton");
            Host.Run(1f);

            Host.Tap("_registerButton");
            // The sign-up logs the new account in.
            FillSignUp("Alice", "secret1");
            Assert.Equal("Alice", ParseUser.CurrentUser.Username);

            // The log-out button shows only once the account exists, hence the wait inside
            // TapOnceShown.
            TapOnceShown("_logoutButton");
            Assert.Null(ParseUser.CurrentUser);

            Host.Tap("LogInButton");
            Host.Tap(Showing("KamiPopupRegisterLogin").transform.Find("_loginButton").gameObject);
            // A refused log-in still closes its popup, so FillLogIn returns null. A fresh log-in
            // popup then shows with the error.
            Assert.Null(FillLogIn("Alice", "wrong"));
            GameObject again = Showing("KamiPopupLogin");
            Assert.Equal(ScriptLocalization.Get("_AC_LOGINFAILED"), Shown(again, "_errorText"));
            Assert.Null(ParseUser.CurrentUser);

            FillLogIn("Alice", "secret1");
            Assert.Equal("Alice", ParseUser.CurrentUser.Username);
            Assert.Null(Host.Find("KamiPopupLogin"));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void UsernamesWithABadWordOrAlreadyTakenAreRefused()
    {
        Run(() =>
        {
            // Another player's account.
            ParseUser other = new ParseUser();
            other.Username = "Alice";
            other.Password = "secret1";
            Assert.True(other.SignUpAsync().IsCompletedSuccessfully);
            ParseUser.LogOutAsync();
            LaunchToMenu();
            Host.Tap("_settingsButton");
            Host.Run(1f);
            Host.Tap("_registerButton");
            // The bad-word refusal keeps the popup open, with its username error shown.
            GameObject popup = FillSignUp("Shithead", "secret1");

            Assert.Equal(ScriptLocalization.Get("_AC_SIGNUPNAMEINVALID"), Shown(popup, "_usernameErrorText"));
            Assert.Null(ParseUser.CurrentUser);

            // Cancel closes the popup, so the next registration opens a fresh one.
            Host.Tap(popup.transform.Find("_cancelButton").gameObject);
            Assert.True(Host.RunUntil(() => popup == null, 1f));
            Host.Tap("_registerButton");
            // The taken name first closes the popup, and a new one then shows with the taken
            // error.
            Assert.Null(FillSignUp("Alice", "secret2"));
            popup = Showing("KamiCreateAccountPopup");

            Assert.Equal(ScriptLocalization.Get("_AC_SIGNUPNAMETAKEN"), Shown(popup, "_usernameErrorText"));
            Assert.Null(ParseUser.CurrentUser);
            Assert.Empty(Host.Exceptions);
        });
    }

    /// <summary>The daily list as the menu hands it to the daily screen, and the screen's first five
    /// days (shown from the copies kept on the device, then from the server).</summary>
    private static LevelInfo[] OpenDaily(Action<int> day)
    {
        AbstractLevelList list = null;
        // The callback gives the day number and the list the menu would hand to the screen; the
        // test keeps both.
        Online.GetDailyChallenge((d, l) => { day(d); list = l; });
        Assert.True(Host.RunUntil(() => list != null, 1f));
        LevelInfo[] daily = list.GetLevels(0, 5, Save, LevelType.DailyChallenge);
        Assert.True(Host.RunUntil(() => daily.All(l => l == null || l.IsLoaded != LevelInfo.LoadState.Loading), 1f));
        Host.Frames(3);
        return daily;
    }

    [Fact]
    public void DailyChallengeGivesTodaysPuzzlesAndCountsAttempts()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Publish(1);
            Publish(2);
            string[] ids = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 3));
            // Today's day number. The three puzzles are set to yesterday, tomorrow and today.
            int today = Online.CurrentDailyDay;
            SetOnServer(ids[2], "DailyChallengeDay", today - 1);
            SetOnServer(ids[1], "DailyChallengeDay", today + 1);
            SetOnServer(ids[0], "DailyChallengeDay", today);

            int day = 0;
            LevelInfo[] daily = OpenDaily(d => day = d);

            Assert.Equal(today, day);
            // Today comes first, then yesterday. Tomorrow's puzzle is not offered.
            Assert.Equal(new[] { ids[0], ids[2] }, Loaded(daily));

            // Two attempts, and the list opened again as the screen does after leaving: the first
            // move of each attempt is where the director reports the puzzle started.
            AbstractSingleton<AnalyticsManager>.Instance.LevelStarted(daily[0]);
            AbstractSingleton<AnalyticsManager>.Instance.LevelStarted(daily[0]);
            // Invalidating makes the next OpenDaily build the list anew instead of reusing the
            // loaded one, as happens after leaving the screen.
            Save.InvalidateLevelList(new LevelListID(LevelType.DailyChallenge));
            daily = OpenDaily(d => day = d);

            // After the two starts, the reopened list's DailyAttempts reads 1 while the saved
            // count reads 2. The yesterday puzzle, which was not started, reads 0.
            Assert.Equal(1, daily[0].DailyAttempts);
            Assert.Equal(0, daily[1].DailyAttempts);
            Assert.Equal(2, Save.HasPlayedDaily(ids[0]));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void TodaysDailyOpensFromTheMenuAndItsPlayIsCounted()
    {
        Run(() =>
        {
            LaunchToMenu();
            // The first story puzzle, of one move, is today's daily.
            Publish(0);
            string id = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 1))[0];
            // This is the only puzzle, so it is today's daily and the screen's Day 1.
            SetOnServer(id, "DailyChallengeDay", Online.CurrentDailyDay);

            OpenFromMenu<DailyChallengeScreen>(3, "ButtonDailyChallengeParent");
            Host.Run(1f);
            Host.Tap("Day 1");
            PlayTheOneMove();

            // A score of 1 is the single move of the perfect play.
            Assert.Equal(1, Save.HasPlayedDaily(id));
            Assert.Equal(1, Save.BestScoreFor(id));

            // The perfect play gives the first daily rank: claimed (the popup takes no press in
            // its first 1.5 s of the device's clock), its sticker lands on the rank screen, and
            // that screen's Back returns to a daily screen that answers its buttons.
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<RankScreen>() != null && !AbstractSingleton<MenuManager>.Instance.Transitioning(), 10f));
            Thread.Sleep(1500);
            Host.Tap("Button " + ScriptLocalization.Get("_POPB_CLAIM"));
            Host.Run(3f);
            Host.Tap(UnityEngine.Object.FindObjectOfType<RankScreen>().transform.Find("_backButton").gameObject);
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<RankScreen>() == null && !AbstractSingleton<MenuManager>.Instance.Transitioning(), 5f));
            Host.Run(1f);
            // Tapping Day 1 again and reaching play shows that the screen came back working.
            Host.Tap("Day 1");
            Playing();
            Assert.Empty(Host.Exceptions);
        });
    }

    // Seven days: a drag to the right brings an older day, the last page is the time-travel tile,
    // which loads the days before the first five, and one of those is played.
    [Fact]
    public void AnOlderDailyLoadedByTimeTravelOpensAndItsPlayIsCounted()
    {
        Run(() =>
        {
            LaunchToMenu();
            // Seven copies of the one-move puzzle, each published as a puzzle of its own.
            for (int i = 0; i < 7; i++)
            {
                Publish(0);
            }
            string[] days = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 7));
            for (int i = 0; i < days.Length; i++)
            {
                // The list is newest first, so days[0] is today and days[6] is six days back,
                // which the screen shows as Day 7.
                SetOnServer(days[i], "DailyChallengeDay", Online.CurrentDailyDay - i);
            }

            OpenFromMenu<DailyChallengeScreen>(3, "ButtonDailyChallengeParent");
            // Five drags reach the last page, the time-travel tile. The exceptions are checked
            // before it is tapped.
            for (int i = 0; i < 5; i++)
            {
                Host.Drag(300f, 1000f, 800f, 1000f);
                Host.Run(1f);
            }
            Assert.Empty(Host.Exceptions);
            Host.Tap("TimeTravel");
            Host.Run(1f);
            // After time travel, one more drag brings the page with the older days, including Day
            // 7.
            Host.Drag(300f, 1000f, 800f, 1000f);
            Host.Run(1f);
            Host.Tap("Day 7");
            PlayTheOneMove();

            Assert.Equal(1, Save.BestScoreFor(days[6]));
            Assert.Equal(1, Save.HasPlayedDaily(days[6]));
            // Only this one daily counts as complete.
            Assert.Equal(1, Save.GetLevelsComplete(LevelType.DailyChallenge));
            Assert.Empty(Host.Exceptions);
        });
    }

    // With no daily puzzle on the server the daily screen shows only tomorrow's tile.
    [Fact]
    public void TheDailyScreenOfAnEmptyStoreShowsNoDay()
    {
        Run(() =>
        {
            LaunchToMenu();
            OpenFromMenu<DailyChallengeScreen>(3, "ButtonDailyChallengeParent");

            Assert.Null(Host.Find("Day 1"));
            Assert.NotNull(Host.Find("Tomorrow"));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void EndlessOpensFromTheMenuAndAPerfectPlayCompletesItsPuzzle()
    {
        Run(() =>
        {
            LaunchToMenu();
            // The first story puzzle, of one move, is in the endless stream.
            Publish(0);
            string id = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 1))[0];
            // Setting EndlessId on the server is what puts the puzzle in the endless stream.
            SetOnServer(id, "EndlessId", "E-" + id);

            // Page 2 of the main menu holds the endless button.
            OpenFromMenu<EndlessScreen>(2, "ButtonEndlessParent");
            Host.Run(1f);
            Host.Tap("EndlessPuzzle");
            PlayTheOneMove();

            Assert.True(Save.EndlessSaveData().HasCompleted(id));
            Assert.Equal(1, Save.EndlessSaveData().GetNumComplete());
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void EndlessLeavesOutCompletedPuzzles()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Publish(1);
            Publish(2);
            string[] ids = Loaded(Load(new LevelListID(LevelType.OnlineLatest), 3));
            foreach (string id in ids)
            {
                SetOnServer(id, "EndlessId", "E-" + id);
            }
            // Published without an EndlessId, so it is never served as an endless puzzle.
            Publish(3);

            // Each puzzle the endless screen shows is kept active until a perfect solve completes it.
            List<string> played = new List<string>();
            // Four rounds for three endless puzzles: the fourth load finds none left and the loop
            // breaks. A puzzle served twice would show up twice in played.
            for (int i = 0; i < 4; i++)
            {
                LevelInfo level = Load(new LevelListID(LevelType.EndlessNormal), 1)[0];
                if (level.IsLoaded != LevelInfo.LoadState.Loaded)
                {
                    break;
                }
                played.Add(level.GUID);
                // One frame passes between setting the puzzle active and completing it, as between
                // a puzzle's start and its perfect solve on the screen.
                Save.EndlessSaveData().SetActivePuzzle(level.GUID);
                Host.Frames(1);
                Save.EndlessSaveData().SetCompleted(level.GUID);
            }
            LevelInfo[] newest = Load(new LevelListID(LevelType.OnlineLatest), 4);

            Assert.Equal(ids.OrderBy(id => id), played.OrderBy(id => id));
            // The newest list leaves out completed puzzles too: of four slots, only the puzzle
            // without an EndlessId loads.
            Assert.Equal(1, Loaded(newest).Length);
            Assert.DoesNotContain(Loaded(newest)[0], ids);
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void FailedQueryReachesTheFaultedTaskHandling()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            // There is no network from here on, so the next query fails.
            Host.Reachability = NetworkReachability.NotReachable;
            bool failedCallback = false;
            // The fourth argument is the failure callback, which the test expects to be called.
            LevelInfo[] newest = Save.GetLevels(new LevelListID(LevelType.OnlineLatest), 0, 1, () => failedCallback = true);
            Assert.True(Host.RunUntil(() => newest[0].IsLoaded != LevelInfo.LoadState.Loading, 1f));
            GameObject popup = Showing("KamiPopupGeneric");

            Assert.Equal(LevelInfo.LoadState.Failed, newest[0].IsLoaded);
            Assert.True(failedCallback);
            Assert.Equal(ScriptLocalization.Get("_POPT_NOCONNECTION"), Shown(popup, "_titleText"));
            // The failed query also marks the version read as failed.
            Assert.Equal(OnlineManager.RequestResult.Failed, Online.IsReadVersion());

            Host.Tap("Button " + ScriptLocalization.Get("_POPB_OKAY"));
            Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            bool? connected = null;
            // The callback answers whether the connection is back.
            Online.VerifyConnectionWithPopups(false, ok => connected = ok);
            Assert.True(Host.RunUntil(() => connected.HasValue, 1f));
            // The failed list is invalidated, so the next Load queries the server anew instead of
            // keeping the failed slot.
            Save.InvalidateLevelList(new LevelListID(LevelType.OnlineLatest));

            Assert.True(connected.Value);
            Assert.Single(Loaded(Load(new LevelListID(LevelType.OnlineLatest), 1)));
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void ExpiredSessionOfATemporaryAccountIsLoggedBackIn()
    {
        Run(() =>
        {
            StartGame();
            Publish(0);
            Host.Frames(2);
            string player = ParseUser.CurrentUser.ObjectId;
            string session = ParseUser.CurrentUser.SessionToken;
            // The server forgets every session.
            JsonObject store = (JsonObject)JsonNode.Parse(File.ReadAllText(ParseStore.FilePath));
            store["sessions"] = new JsonObject();
            File.WriteAllText(ParseStore.FilePath, store.ToJsonString());

            // The first query made with the forgotten session fails.
            LevelInfo.LoadState failed = Load(new LevelListID(LevelType.OnlineLatest), 1)[0].IsLoaded;
            // The game then logs the same temporary account in again, with a new session, and the
            // version read succeeds.
            Assert.True(Host.RunUntil(() => Online.IsReadVersion() == OnlineManager.RequestResult.Successful, 1f));
            Save.InvalidateLevelList(new LevelListID(LevelType.OnlineLatest));
            LevelInfo[] again = Load(new LevelListID(LevelType.OnlineLatest), 1);

            Assert.Equal(LevelInfo.LoadState.Failed, failed);
            Assert.Equal(player, ParseUser.CurrentUser.ObjectId);
            Assert.NotEqual(session, ParseUser.CurrentUser.SessionToken);
            // The reloaded puzzle still belongs to the same player.
            Assert.Equal(player, again[0].UserGUID);
            Assert.Empty(Host.Exceptions);
        });
    }

    [Fact]
    public void TypedGiftCodeGivesItsHintsOnce()
    {
        // The test's own gift in the server store.
        File.WriteAllText(ParseStore.FilePath, "{\"server\": {\"gifts\": {\"2468024\": {\"hints\": 5, \"uses\": 1}}}}");
        Run(() =>
        {
            LaunchToMenu();
            int hints = Save.GetCredits();
            Host.Tap("_settingsButton");
            Host.Run(1f);
            Host.Tap("_creditsButton");
            Host.Run(1f);
            List<string> titles = new List<string>();
            // The same code is typed twice, and only the first time redeems it.
            for (int i = 0; i < 2; i++)
            {
                // The info menu's code button.
                Host.Tap("_codeButton");
                Showing("KamiPopupGift");
                TypeInto("_fieldGift", "2468024");
                Host.Tap("Button " + ScriptLocalization.Get("_POPB_DONE"));
                GameObject answer = Showing("KamiPopupGeneric");
                titles.Add(Shown(answer, "_titleText"));
                Host.Tap("Button " + ScriptLocalization.Get("_POPB_OKAY"));
                Assert.True(Host.RunUntil(() => answer == null, 1f));
            }

            // First the redeemed title, then the code title for the used-up code.
            Assert.Equal(new[] { ScriptLocalization.Get("_POPT_HINTGIFTREDEEMED"), ScriptLocalization.Get("_POPT_CODE") }, titles);
            // The five hints are added only once.
            Assert.Equal(hints + 5, Save.GetCredits());
            Assert.Empty(Host.Exceptions);
        });
    }
}
