/*
 * Drives the game's guild screens end to end against a test server. Each test taps Home's guild
 * button, works the popups, and then checks both the client's guild manager and the server's
 * stored records. Other players are made by posting form messages straight to the server through
 * Call. That lets the player's guild be filled, promoted or handed over without touching the UI.
 * One game and server are shared by the whole "Game" collection, so the constructor and Dispose
 * both run LeaveAnyGuild, and tests that change level, money or config restore them in finally
 * blocks. The static helpers at the end are imported by the war tests too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// Guild jobs from the Home screen's guild button. Each test starts and ends with the player in no guild,
    /// on Home, with no popup open. Other players are made and moved with plain server messages.
    /// </summary>
    [Collection("Game")]
    public class GuildTests : IDisposable
    {
        /// <summary>
        /// The fixture shared by every test in the "Game" collection; its game and server outlive
        /// each test, which is why the state is reset around every test.
        /// </summary>
        private readonly GameFixture game;

        public GuildTests(GameFixture game)
        {
            this.game = game;
            // The fixture is shared, so an earlier test, even a failed one, may have left the
            // player in a guild or behind a popup; this puts the test at its stated start.
            LeaveAnyGuild(game);
        }

        public void Dispose()
        {
            // xUnit calls Dispose even after a failed assertion, so the next test still starts
            // guildless and on Home.
            LeaveAnyGuild(game);
        }

        [Fact]
        public void A_player_finds_a_guild_by_name_views_it_and_joins_it()
        {
            // With no guild the button opens the join popup; OpenGuildButton waits until that
            // popup is visible before returning it.
            JoinGuildPopup join = OpenGuildButton<JoinGuildPopup>(game);
            // The list is filled from the server after the popup shows, so the first entries are
            // waited for before any name is read.
            Assert.True(game.Run(() => Entries<GuildEntry>(join).Any()));
            Assert.Contains("Iron Wolves", Entries<GuildEntry>(join).Select(e => e.GuildNameText.text));

            // The lowercase query is expected to find the capitalised guild and nothing else.
            join.SearchInput.Text = "storm";
            // SendMessage calls the named handler on the popup's components by name, as its button
            // would, whether or not the handler is public.
            join.SendMessage("OnSearchClick");
            Assert.True(game.Run(() => Entries<GuildEntry>(join).Select(e => e.GuildNameText.text).SequenceEqual(new[] { "Storm Riders" })));
            // Read straight after the wait, since the entry is already built once its name shows.
            Assert.False(Entries<GuildEntry>(join).Single().JoinButton.activeSelf);   // invite only, and no invite from it

            // The details popup takes over from the join popup, which comes back when details is
            // hidden, hence the second Await.
            Entries<GuildEntry>(join).Single().OnDetails();
            GuildDetailsPopup details = Await<GuildDetailsPopup>(game);
            // GuildInfo showing marks the guild's data as loaded; the member entries are only read
            // after that.
            Assert.True(game.Run(() => details.GuildInfo.gameObject.activeSelf));
            Assert.Equal(new[] { "Oskar" }, Entries<GuildMemberEntry>(details).Select(m => m.NameText.text));
            details.Hide();

            join = Await<JoinGuildPopup>(game);
            // Clearing the search reloads the full list, so the guild has to be waited for again
            // before its entry can be used.
            join.SendMessage("OnClearClick");
            Assert.True(game.Run(() => Entries<GuildEntry>(join).Any(e => e.GuildNameText.text == "Iron Wolves")));
            Entries<GuildEntry>(join).First(e => e.GuildNameText.text == "Iron Wolves").OnJoin();

            // A successful join replaces the join popup with the player's own guild popup.
            GuildPopup popup = Await<GuildPopup>(game);
            Assert.Equal("Iron Wolves", Managers.Guild.Guild.Name);
            // The manager holds the new guild by the time the popup shows, but the member list
            // fills later, so only the count is waited on.
            Assert.True(game.Run(() => Entries<GuildMemberEntry>(popup).Count() == 3));
            // game.Stored is the server's record of this player; faction_id is the guild id, and
            // guild 1 is the one just joined.
            Assert.Equal(1, (int)game.Stored["faction_id"]);
            // getGuildInfo asks the server directly, so membership is confirmed apart from the
            // client's cached view.
            Assert.Contains(Managers.Player.UserID, GuildOf(1)["members"].Select(m => (int)m["user_id"]));
        }

        [Fact]
        public void A_member_leaves_the_guild()
        {
            // Join goes through the manager with no UI and returns once the client holds guild 1.
            Join(game, 1);
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            popup.OnLeaveGuild();
            // Leaving asks for confirmation first; OnAction confirms it.
            Await<CallToActionPopup>(game).OnAction();

            // Both the guild state and the popup's closing follow the server reply, so they are
            // waited on together.
            Assert.True(game.Run(() => !Managers.Guild.PlayerHasGuild && !popup.IsVisible));
            // 0 is the stored faction_id of a player in no guild.
            Assert.Equal(0, (int)game.Stored["faction_id"]);
            Assert.DoesNotContain(Managers.Player.UserID, GuildOf(1)["members"].Select(m => (int)m["user_id"]));
        }

        [Fact]
        public void A_player_creates_a_guild_and_pays_its_cost()
        {
            // Gold is read first so the charge can be checked as a difference.
            int gold = Managers.Player.SoftCurrency;
            JoinGuildPopup join = OpenGuildButton<JoinGuildPopup>(game);
            join.ShowCreateGuildPopup();
            CreateGuildPopup create = Await<CreateGuildPopup>(game);
            create.GuildNameInputField.Text = "Night Owls";
            create.GreetingInputField.Text = "Hoot";
            // Index 1 of the type selector is expected to be stored as recruitment_status 1.
            create.GuildType.SelectedIndex = 1;
            create.SendMessage("CreateGuild");

            GuildPopup popup = Await<GuildPopup>(game);
            // The guild popup can show before the new guild's data arrives, when Guild may still
            // be null, hence the null-conditional.
            Assert.True(game.Run(() => Managers.Guild.Guild?.Message == "Hoot"));
            Assert.Equal("Night Owls", Managers.Guild.Guild.Name);
            Assert.True(Managers.Guild.PlayerIsLeader);
            // The client's gold falls by CreateGuildCost, and the server check below uses 500, so
            // both must agree: 1200 gold becomes 700.
            Assert.Equal(gold - Managers.Guild.CreateGuildCost, Managers.Player.SoftCurrency);
            // The new guild's id is known only from the player's stored faction_id.
            JObject guild = GuildOf((int)game.Stored["faction_id"]);
            Assert.Equal("Night Owls", (string)guild["name"]);
            Assert.Equal(1, (int)guild["recruitment_status"]);
            Assert.Equal(Managers.Player.UserID, (int)guild["leader_id"]);
            Assert.Equal(gold - 500, (int)game.Stored["user_data"]["money"]);
        }

        [Fact]
        public void The_leader_changes_the_guild_settings()
        {
            // The player leads a fresh guild founded by another account, so the renaming leaves
            // the shared guilds untouched.
            LeadNewGuild(game);
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            // The settings tab shows only for the leader; the roles test checks it is hidden for a
            // member and an officer.
            Assert.True(popup.SettingsTab.activeSelf);
            popup.GuildNameInputField.Text = "Renamed";
            popup.GreetingInputField.Text = "New greeting";
            // Type index 2 is expected to be stored as recruitment_status 2, a closed guild.
            popup.GuildType.SelectedIndex = 2;
            // Badge index 1 should be stored as the icon id of GuildIcons[1], not as the index.
            popup.BadgeToggleGroup.SelectedIndex = 1;
            popup.SendMessage("SaveSettings");

            // The save is asynchronous, so the name is waited on and the other fields are read
            // once it has changed.
            Assert.True(game.Run(() => Managers.Guild.Guild.Name == "Renamed"));
            Assert.Equal("New greeting", Managers.Guild.Guild.Message);
            Assert.Equal(2, Managers.Guild.Guild.RecruitmentStatus);
            Assert.False(popup.InviteButton.gameObject.activeSelf);   // a closed guild takes no invites
            JObject guild = GuildOf(Managers.Guild.Guild.GuildID);
            Assert.Equal("Renamed", (string)guild["name"]);
            Assert.Equal(2, (int)guild["recruitment_status"]);
            Assert.Equal(Managers.Guild.GuildIcons[1].IconId, (int)guild["icon_id"]);
        }

        [Fact]
        public void The_leader_invites_a_player_who_then_sees_and_accepts_the_invite()
        {
            LeadNewGuild(game);
            var other = NewPlayer(game);
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            popup.ShowInvitePopup();
            InviteToGuildPopup invite = Await<InviteToGuildPopup>(game);
            // The invite is addressed by the id typed into the field, as a player would enter it.
            invite.PlayerIdInputField.Text = other.Id;
            invite.OnInvite();

            int guildId = Managers.Guild.Guild.GuildID;
            // OnInvite returns before the server has stored the invite, so the server's list is
            // polled.
            Assert.True(game.Run(() => GuildOf(guildId)["invites"].Any(i => (string)i["user_id"] == other.Id)));
            // updateGuild sent as the other player returns that player's pending invites under
            // faction_invites.
            JObject seen = Call(game, "updateGuild", other);
            Assert.Equal(guildId, (int)seen["faction_invites"].Single(i => (int)i["faction_id"] == guildId)["faction_id"]);
            // Acceptance is sent as the invited player; the invite must then be gone and the
            // player listed as a member.
            Assert.True((bool)Call(game, "acceptGuildInvite", other, "faction_id", guildId.ToString())["result"]);
            Assert.Empty(GuildOf(guildId)["invites"]);
            Assert.Contains(other.Id, GuildOf(guildId)["members"].Select(m => (string)m["user_id"]));
        }

        [Fact]
        public void The_leader_promotes_a_member_and_kicks_one()
        {
            // After the handover the founder stays in the guild as an officer; the demotion below
            // relies on that.
            var founder = LeadNewGuild(game);
            int guildId = Managers.Guild.Guild.GuildID;
            var member = NewPlayer(game);
            Call(game, "joinGuild", member, "faction_id", guildId.ToString());
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            // The member joined through the server only, so the manager is refreshed to list them:
            // player, founder and member make three.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Entries<GuildMemberEntry>(popup).Count() == 3));

            Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == member.Name).OnPromote();
            // GetMember takes the numeric user id and gives null while the list reloads, hence the
            // null-conditional.
            Assert.True(game.Run(() => Managers.Guild.GetMember(int.Parse(member.Id))?.Role == ServiceGuildMemberData.ROLE_OFFICER));
            Assert.Equal(ServiceGuildMemberData.ROLE_OFFICER, (int)Member(guildId, member.Id)["member_role"]);

            // Fetched again after the promotion so the entries read belong to the popup shown now.
            popup = Await<GuildPopup>(game);
            Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == founder.Name).OnDemote();   // the founder is an officer: demoted
            // Role 0 is a plain member.
            Assert.True(game.Run(() => Managers.Guild.GetMember(int.Parse(founder.Id))?.Role == 0));
            popup = Await<GuildPopup>(game);
            // The kick button shows only once the entry reflects the demotion to plain member.
            Assert.True(game.Run(() => Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == founder.Name).KickButton.gameObject.activeSelf));
            Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == founder.Name).OnDemote();   // a plain member: kicked
            // The kick asks for confirmation, which OnAction gives.
            Await<CallToActionPopup>(game).OnAction();

            Assert.True(game.Run(() => Managers.Guild.GetMember(int.Parse(founder.Id)) == null));
            Assert.Null(Member(guildId, founder.Id));
            // GetPlayer reads another player's stored record; a kicked player's faction_id goes
            // back to 0.
            Assert.Equal(0, (int)game.Server.GetPlayer(founder.Id)["faction_id"]);
        }

        [Fact]
        public void Roles_decide_what_a_member_an_officer_and_the_leader_may_do()
        {
            // A plain member: no settings, no invites, no admin controls, and the server refuses a promotion.
            var leader = NewPlayer(game);
            // Another account founds the guild, so the player joins it as a plain member.
            Call(game, "createGuild", leader, "guild_name", "Ranks");
            // createGuild's reply isn't read; the new guild's id comes from the founder's stored
            // record.
            int guildId = (int)game.Server.GetPlayer(leader.Id)["faction_id"];
            Join(game, guildId);
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            Assert.True(game.Run(() => Entries<GuildMemberEntry>(popup).Count() == 2));
            Assert.False(popup.SettingsTab.activeSelf);
            Assert.False(popup.InviteButton.gameObject.activeSelf);
            // AdminPanel is the per-entry control set; none shows on any entry for a plain member.
            Assert.All(Entries<GuildMemberEntry>(popup), e => Assert.False(e.AdminPanel.activeSelf));
            bool? promoted = null;
            // Calling the manager directly bypasses the hidden controls, to show the server itself
            // refuses; the result stays null until the reply comes.
            Managers.Guild.PromoteMember(int.Parse(leader.Id), r => promoted = r.Response.Result);
            Assert.True(game.Run(() => promoted != null));
            Assert.False(promoted);

            // An officer invites and manages plain members, not the leader.
            var member = NewPlayer(game);
            Call(game, "joinGuild", member, "faction_id", guildId.ToString());
            // Promotion is done server-side by the leader, so the client learns it only after
            // UpdateGuild.
            Call(game, "promoteMember", leader, "target_user_id", Managers.Player.UserID.ToString());
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Managers.Guild.PlayerIsOfficer && Entries<GuildMemberEntry>(popup).Count() == 3));
            Assert.True(popup.InviteButton.gameObject.activeSelf);
            Assert.False(popup.SettingsTab.activeSelf);
            // An officer gets admin controls on plain members but not on the leader's entry.
            Assert.False(Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == leader.Name).AdminPanel.activeSelf);
            Assert.True(Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == member.Name).AdminPanel.activeSelf);

            // The leader: settings; promoting an officer hands over the leadership after a confirmation; a leader
            // with members cannot leave.
            Call(game, "assignGuildLeader", leader, "target_user_id", Managers.Player.UserID.ToString());
            // The handover also happened on the server only, so the client is refreshed before the
            // leader's view is checked.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Managers.Guild.PlayerIsLeader && popup.SettingsTab.activeSelf));
            popup.OnLeaveGuild();
            // A leader with members gets a message instead of the leave confirmation, and the
            // stored guild stays the same.
            game.Shown<MessagePopup>();
            Assert.Equal(guildId, (int)game.Stored["faction_id"]);
            // The guild popup comes back once the message closes, and a fresh reference is taken.
            popup = Await<GuildPopup>(game);
            // The old leader is now an officer, so the leader's promote on that entry hands over
            // the leadership.
            Entries<GuildMemberEntry>(popup).Single(e => e.NameText.text == leader.Name).OnPromote();
            Await<CallToActionPopup>(game).OnAction();
            // After the handover the player steps down to officer.
            Assert.True(game.Run(() => Managers.Guild.PlayerIsOfficer));
            Assert.Equal(int.Parse(leader.Id), (int)GuildOf(guildId)["leader_id"]);
        }

        [Fact]
        public void Creating_a_guild_needs_the_level_and_the_gold()
        {
            // Both are saved so the finally block can put them back on the shared game.
            int level = Managers.Player.Level, gold = Managers.Player.SoftCurrency;
            try
            {
                // One level under the requirement; the shown check waits until the client's update
                // reflects it.
                SetPlayer(game, "level", Managers.Guild.CreateGuildLevelReq - 1, () => Managers.Player.Level < Managers.Guild.CreateGuildLevelReq);
                JoinGuildPopup join = OpenGuildButton<JoinGuildPopup>(game);
                join.ShowCreateGuildPopup();
                // Below the level, asking to create shows a message and the create popup must not
                // open.
                game.Shown<MessagePopup>();
                Assert.DoesNotContain(Object.FindObjectsOfType<CreateGuildPopup>(), p => p.State == Popup.TState.Visible);
                // game.Home clears the message and returns Home before the gold case.
                game.Home();

                SetPlayer(game, "level", level, () => Managers.Player.Level == level);
                // The level is restored first, so only the gold, one short of the cost, can block
                // the second attempt.
                SetPlayer(game, "money", Managers.Guild.CreateGuildCost - 1, () => Managers.Player.SoftCurrency < Managers.Guild.CreateGuildCost);
                join = OpenGuildButton<JoinGuildPopup>(game);
                join.ShowCreateGuildPopup();
                CreateGuildPopup create = Await<CreateGuildPopup>(game);
                create.GuildNameInputField.Text = "Too Poor";
                // This time the popup opens; the shortage is met only on submit, which ends in a
                // message.
                create.SendMessage("CreateGuild");
                game.Shown<MessagePopup>();
                // A short wait lets any late reply land before the guild state is read.
                game.Frames(1);
                Assert.False(Managers.Guild.PlayerHasGuild);
                Assert.Equal(0, (int)game.Stored["faction_id"]);
                // The stored money is still one under the cost, so nothing was charged: with a
                // cost of 500 it stays 499.
                Assert.Equal(Managers.Guild.CreateGuildCost - 1, (int)game.Stored["user_data"]["money"]);
            }
            finally
            {
                // Runs after a failed assertion too, so later tests find the level, gold and Home
                // as before.
                game.Home();
                SetPlayer(game, "level", level, () => Managers.Player.Level == level);
                SetPlayer(game, "money", gold, () => Managers.Player.SoftCurrency == gold);
            }
        }

        [Fact]
        public void An_invite_shows_until_it_is_rejected_and_opens_an_invite_only_guild()
        {
            var leader = NewPlayer(game);
            Call(game, "createGuild", leader, "guild_name", "Closed Circle");
            int guildId = (int)game.Server.GetPlayer(leader.Id)["faction_id"];
            // Form fields are strings; recruitment_status 1 makes the guild invite only.
            Call(game, "setGuildSettings", leader, "name", "Closed Circle", "recruitment_status", "1", "min_rating", "0", "text", "", "icon_id", "1");
            // The invite goes to the test player's numeric id, sent as the leader.
            Call(game, "sendGuildInvite", leader, "target_user_id", Managers.Player.UserID.ToString());
            // The invite was made server-side, so the manager is refreshed before its invite list
            // is checked.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Managers.Guild.Invites.Any(i => i.GuildID == guildId)));

            // Invite only: joining without the invite fails; with it, the guild's search entry offers Join.
            bool? joined = null;
            // The result comes in the callback, so the nullable stays null until the server
            // answers.
            Managers.Guild.JoinGuild(guildId, r => joined = r.Response.Result);
            Assert.True(game.Run(() => joined != null));
            Assert.False(joined);
            JoinGuildPopup join = OpenGuildButton<JoinGuildPopup>(game);
            // Pending invites show as GuildInvite entries in the join popup, apart from the
            // GuildEntry search rows.
            Assert.True(game.Run(() => Entries<GuildInvite>(join).Any(i => i.model.GuildID == guildId)));
            join.SearchInput.Text = "Closed";
            join.SendMessage("OnSearchClick");
            Assert.True(game.Run(() => Entries<GuildEntry>(join).Any(e => e.GuildNameText.text == "Closed Circle")));
            Assert.True(Entries<GuildEntry>(join).Single(e => e.GuildNameText.text == "Closed Circle").JoinButton.activeSelf);

            // Rejected: gone from the list, the server and the manager; the Join offer goes with it.
            join.SendMessage("OnClearClick");
            // Clearing the search reloads the list, invites included, so the invite is waited for
            // again.
            Assert.True(game.Run(() => Entries<GuildInvite>(join).Any(i => i.model.GuildID == guildId)));
            Entries<GuildInvite>(join).Single(i => i.model.GuildID == guildId).OnReject();
            // The entry goes from the list at once, while the server's removal is polled next.
            Assert.DoesNotContain(Entries<GuildInvite>(join), i => i.model.GuildID == guildId);
            Assert.True(game.Run(() => !GuildOf(guildId)["invites"].Any()));
            // The manager's invite list changes only on UpdateGuild, so it is refreshed before the
            // check.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => !Managers.Guild.Invites.Any(i => i.GuildID == guildId)));
        }

        [Fact]
        public void Leaving_is_refused_during_a_rumble_unless_the_config_allows_it()
        {
            Join(game, 1);
            try
            {
                // EditStatic changes the server's shared config; UpdateGame makes the client load
                // it again.
                game.Server.EditStatic(s => s["config_data"]["guild_leave_during_rumble"] = 0);
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => !Managers.Player.ConfigData.AllowGuildLeaveDuringRumble));
                // A rumble must be running on the server; leaving is only refused during one.
                Assert.True(Managers.GuildWar.GuildWarActive);
                GuildPopup popup = OpenGuildButton<GuildPopup>(game);
                popup.OnLeaveGuild();
                game.Shown<MessagePopup>();
                // The refusal comes as a message, with no leave confirmation.
                Assert.DoesNotContain(Object.FindObjectsOfType<CallToActionPopup>(), p => p.State == Popup.TState.Visible);
                Assert.Equal(1, (int)game.Stored["faction_id"]);
            }
            finally
            {
                // Put back in finally, whatever the outcome, so later tests and LeaveAnyGuild find
                // leaving allowed again.
                game.Server.EditStatic(s => s["config_data"]["guild_leave_during_rumble"] = 1);
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.AllowGuildLeaveDuringRumble));
            }
        }

        // ------------------------------------------------------------------ steps shared with GuildWarTests

        internal sealed class Account
        {
            /// <summary>
            /// A server account's credentials, sent with each Call made as that player; Name is the
            /// display name set when it was made.
            /// </summary>
            public string Id, Password, Name;
        }

        /// <summary>Another player, made as the game makes one (getUserAccount without credentials).</summary>
        internal static Account NewPlayer(GameFixture game)
        {
            // A null account sends no user_id or password, so the server makes a new account and
            // returns its id and password.
            JObject made = Call(game, "getUserAccount", null);
            // The name is built from the new id, so each made player can be found by name in
            // member lists.
            var account = new Account { Id = (string)made["new_user"], Password = (string)made["new_password"], Name = "Player " + made["new_user"] };
            Call(game, "setUserName", account, "name", account.Name);
            return account;
        }

        /// <summary>A server message sent as another player.</summary>
        internal static JObject Call(GameFixture game, string message, Account who, params string[] fields)
        {
            // Every Call sends the message name; the credentials and fields are added to the same
            // form.
            var form = new Dictionary<string, string> { { "message", message } };
            if (who != null)
            {
                form["user_id"] = who.Id;
                form["password"] = who.Password;
            }
            // Fields are read as name and value pairs; a trailing odd item is skipped, and a later
            // pair with the same key overwrites an earlier one. Example: ("faction_id", "3") sets
            // form["faction_id"] = "3".
            for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
            // The post and the read block on Result; the reply must be a JSON object, or
            // JObject.Parse throws.
            using (var http = new HttpClient())
                return JObject.Parse(http.PostAsync(game.Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Another player founds a guild, the player joins it and is handed the leadership; returns the founder.</summary>
        internal static Account LeadNewGuild(GameFixture game)
        {
            Account founder = NewPlayer(game);
            // The guild name includes the founder's id, so each new guild's name differs from the
            // rest.
            Call(game, "createGuild", founder, "guild_name", "Guild of " + founder.Id);
            // The founder's guild id is read from its stored record, then the player joins it as a
            // plain member.
            Join(game, (int)game.Server.GetPlayer(founder.Id)["faction_id"]);
            Call(game, "assignGuildLeader", founder, "target_user_id", Managers.Player.UserID.ToString());
            // Leadership changed on the server only, so the manager is refreshed and the change is
            // waited for.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Managers.Guild.PlayerIsLeader));
            return founder;
        }

        internal static void Join(GameFixture game, int guildId)
        {
            // No callback: a refused join shows only as the wait below failing.
            Managers.Guild.JoinGuild(guildId, null);
            Assert.True(game.Run(() => Managers.Guild.Guild?.GuildID == guildId));
        }

        /// <summary>Back Home (the guild screens show the player's guild), then leaves any guild (a leader's guild passes to the next member).</summary>
        internal static void LeaveAnyGuild(GameFixture game)
        {
            // Goes Home only when needed: another scene, input disabled, a popup open, or popups
            // still queued.
            Action home = () => { if (SceneManager.GetActiveScene().name != "HomeScreen" || !tk2dUIManager.Instance.InputEnabled || Managers.Popup.popupIsOpen || !Managers.Popup.queueIsEmpty) game.Home(); };
            home();
            if (!Managers.Guild.PlayerHasGuild) return;
            // A leader's leave goes through too; the guild passes to the next member, as the
            // summary says.
            Managers.Guild.LeaveGuild(null);
            Assert.True(game.Run(() => !Managers.Guild.PlayerHasGuild));
            // Leaving can close or bring up screens after the manager drops the guild, so after a
            // short wait Home is checked again.
            game.Frames(0.5);
            home();
        }

        /// <summary>The Home guild button's popup: the guild's own, or the way into one.</summary>
        internal static T OpenGuildButton<T>(GameFixture game) where T : Popup
        {
            // Taps the button as a player would; which popup opens depends on whether the player
            // has a guild.
            Object.FindObjectOfType<HomeSceneController>().guildButton.OnAction();
            return Await<T>(game);
        }

        /// <summary>Waits for the popup, closing quest rewards that show on the way.</summary>
        internal static T Await<T>(GameFixture game) where T : Popup
        {
            // Quest and reward popups are closed on every poll, since they can stand in front of
            // the wanted popup; Run's result is ignored and Shown makes the final check.
            game.Run(() => { DismissQuests(); return Object.FindObjectsOfType<T>().Any(p => p.State == Popup.TState.Visible); });
            return game.Shown<T>(1);
        }

        /// <summary>Quest rewards finished on the way (the boot's, joining a guild) are closed unopened.</summary>
        internal static void DismissQuests()
        {
            // Only active popups under V2Container are visited.
            foreach (Popup side in Managers.Popup.V2Container.GetComponentsInChildren<Popup>(false))
                if ((side is QuestCompletePopup || side is RewardPopup) && side.State == Popup.TState.Visible)
                {
                    // The before-hide callback is cleared, so hiding runs no follow-up action the
                    // popup had set.
                    side.setOnBeforeHide(null);
                    side.Hide();
                }
        }

        /// <summary>The live entries of a list in a popup.</summary>
        internal static IEnumerable<T> Entries<T>(Component popup) where T : Component
        {
            // Only rows active in the hierarchy are returned, so rows hidden for reuse are never
            // read.
            return popup.GetComponentsInChildren<T>(false).Where(e => e.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Instance shortcut for the test's own fixture.
        /// </summary>
        internal JObject GuildOf(int guildId)
        {
            return GuildOf(game, guildId);
        }

        internal static JObject GuildOf(GameFixture game, int guildId)
        {
            // Asked as the test player, so the server's stored guild, with name, members, invites,
            // leader and icon, is read apart from the client's cache.
            JObject view = Call(game, "getGuildInfo", Self(), "faction_id", guildId.ToString());
            return (JObject)view["guild_info"];
        }

        private JToken Member(int guildId, string userId)
        {
            // Null when the user is not among the members.
            return GuildOf(guildId)["members"].FirstOrDefault(m => (string)m["user_id"] == userId);
        }

        private static Account Self()
        {
            // The game's own stored credentials, so a Call can post as the test player.
            return new Account { Id = Managers.Authentication.UserID, Password = Managers.Authentication.Password };
        }

        /// <summary>Changes the player's stored user data and waits for the game's update to show it.</summary>
        internal static void SetPlayer(GameFixture game, string key, int value, Func<bool> shown)
        {
            // Edits the server's record directly; UpdateGame makes the client fetch it, and shown
            // waits until the change is seen.
            game.Server.EditPlayer(Managers.Authentication.UserID, p => p["user_data"][key] = value);
            Managers.Initialization.UpdateGame();
            Assert.True(game.Run(shown));
        }
    }
}
