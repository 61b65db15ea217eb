/*
 * Maps TScreen values to scene name strings through a fixed table, logging an error and rethrowing
 * when a screen has no entry.
 */
using System;
using System.Collections.Generic;
public static class TScreenNames {
    /// <summary>
    /// Names don't always follow the enum names: Transition maps to "TransferScreen" and
    /// LostConnection has no "Screen" suffix, so add each new screen here explicitly.
    /// </summary>
    private static readonly Dictionary<TScreen, string> sceneNames = new Dictionary<TScreen, string>{
        {TScreen.Intro, "IntroScreen"},
        {TScreen.Home, "HomeScreen"},
        {TScreen.EditDeck, "EditDeckScreen"},
        {TScreen.Combat, "CombatScreen"},
        {TScreen.Shop, "ShopScreen"},
        {TScreen.PvP, "PvPScreen"},
        {TScreen.Map, "MapScreen"},
        {TScreen.EventMap, "EventMapScreen"},
        {TScreen.Research, "ResearchScreen"},
        {TScreen.GuildWar, "GuildWarScreen"},
        {TScreen.GuildSiege, "GuildSiegeScreen"},
        {TScreen.HeroSquad, "HeroSquadScreen"},
        {TScreen.BurgerBoss, "BurgerBossScreen"},
        {TScreen.SpriteLoadingTest, "SpriteLoadingTestScreen"},
        {TScreen.LostConnection, "LostConnection"},
        {TScreen.Transition, "TransferScreen"},
    };
    public static string Get(TScreen screen) {
        try {
            return sceneNames[screen];
        }
        catch (Exception e) {
            // An unmapped screen makes the indexer throw KeyNotFoundException; the screen value is
            // logged, then the exception goes back to the caller.
            DorvaDex._Log<DorvaDex.SLog.Default>.Error("No name defined for " + screen);
            throw e;
        }
    }
}
