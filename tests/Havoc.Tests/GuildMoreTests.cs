/*
 * Covers guild server calls that have no screen of their own, plus a member's practice challenge,
 * using the shared helpers imported statically from GuildTests. The constructor and Dispose both
 * call LeaveAnyGuild, so each test starts guildless even if the previous one failed partway and
 * leaves the next one guildless too. Each test issues a manager call with a callback that sets a
 * local, waits on it with game.Run, then checks the stored server data.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using static Havoc.Tests.GuildTests;

namespace Havoc.Tests
{
    /// <summary>
    /// Guild jobs with no screen of their own (invite revokes, top guilds, the chat's character token) and the
    /// member challenge. Each test starts and ends with the player in no guild, on Home, with no popup open.
    /// </summary>
    [Collection("Game")]
    public class GuildMoreTests : IDisposable
    {
        private readonly GameFixture game;

        public GuildMoreTests(GameFixture game)
        {
            this.game = game;
            LeaveAnyGuild(game);
        }

        public void Dispose()
        {
            LeaveAnyGuild(game);
        }

        [Fact]
        public void The_leader_revokes_one_invite_then_all()
        {
            LeadNewGuild(game);
            int guildId = Managers.Guild.Guild.GuildID;
            Account first = NewPlayer(game), second = NewPlayer(game), third = NewPlayer(game);
            int sent = 0;
            foreach (Account a in new[] { first, second, third })
                Managers.Guild.SendInvite(int.Parse(a.Id), r => sent++);
            Assert.True(game.Run(() => sent == 3));
            // Reads the guild record on the server side rather than the client's copy.
            Assert.Equal(3, GuildOf(game, guildId)["invites"].Count());

            bool? revoked = null;
            Managers.Guild.RevokeInvite(int.Parse(first.Id), r => revoked = r.Response.Result);
            Assert.True(game.Run(() => revoked != null));
            Assert.True(revoked);
            // Both lists are sorted because the order in which the invites are stored is not
            // fixed.
            Assert.Equal(new[] { second.Id, third.Id }.OrderBy(i => i), GuildOf(game, guildId)["invites"].Select(i => (string)i["user_id"]).OrderBy(i => i));   // the three invites go out at once
            // The revoked player's own guild update no longer lists the invite.
            Assert.DoesNotContain(Call(game, "updateGuild", first)["faction_invites"], i => (int)i["faction_id"] == guildId);

            revoked = null;
            Managers.Guild.RevokeAllInvites(r => revoked = r.Response.Result);
            Assert.True(game.Run(() => revoked != null));
            Assert.True(revoked);
            Assert.Empty(GuildOf(game, guildId)["invites"]);
        }

        [Fact]
        public void The_top_guilds_list_shows_the_stored_guilds()
        {
            System.Collections.Generic.List<ServiceGuildData> top = null;
            Managers.Guild.GetTopGuilds(r => top = r.Guilds);
            Assert.True(game.Run(() => top != null));
            Assert.Contains("Iron Wolves", top.Select(g => g.Name));
            Assert.Contains("Storm Riders", top.Select(g => g.Name));   // invite only, still listed
        }

        [Fact]
        public void The_guild_chat_asks_for_a_character_token_and_gets_a_new_one()
        {
            string before = Managers.Guild.CharacterToken;
            int updated = 0;
            // The listener is registered before the chat opens so the update cannot be missed, and
            // it is removed in finally so it does not outlive the test.
            Callback onUpdated = () => updated++;
            Messenger.AddListener("CHARACTER_TOKEN_UPDATED", onUpdated);
            try
            {
                Object.FindObjectOfType<HomeSceneController>().ShowGuildChatPopup();   // the chat window asks for a token
                Assert.True(game.Run(() => updated > 0));
                Assert.False(string.IsNullOrEmpty(Managers.Guild.CharacterToken));
                // The chat gets a fresh token, not the one held before.
                Assert.NotEqual(before, Managers.Guild.CharacterToken);
            }
            finally
            {
                Messenger.RemoveListener("CHARACTER_TOKEN_UPDATED", onUpdated);
            }
        }

        [Fact]
        public void A_member_challenges_another_to_a_practice_battle_and_forfeits_it()
        {
            Join(game, 1);
            GuildPopup popup = OpenGuildButton<GuildPopup>(game);
            // Polls until the member list has loaded all three members.
            Assert.True(game.Run(() => Entries<GuildMemberEntry>(popup).Count() == 3));
            // Picks the first member whose entry shows a challenge button.
            GuildMemberEntry other = Entries<GuildMemberEntry>(popup).First(e => e.ChallengeButton.gameObject.activeSelf);
            other.OnChallenge();

            // Waits for input to come back on as well, so the forfeit is sent to a battle that has
            // fully started.
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen" && tk2dUIManager.Instance.InputEnabled, 30), "no battle started");
            // A guild practice battle is stored with type 8.
            Assert.Equal(8, (int)game.Stored["battle"]["type"]);
            bool? forfeited = null;
            Managers.Combat.ForfeitBattle(r => forfeited = r.Response.Result);
            Assert.True(game.Run(() => forfeited != null));
            Assert.True(forfeited);
            // Forfeiting removes the stored battle.
            Assert.Null(game.Stored["battle"]);
        }
    }
}
