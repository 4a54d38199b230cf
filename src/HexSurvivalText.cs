using System;
using System.Collections.Generic;

/// <summary>
/// Test-local localisation that preserves the main menu string service while
/// keeping the vanishing-tile race from mutating shared race services.
/// </summary>
public static class HexSurvivalText
{
    /// <summary>
    /// Each key maps to exactly six strings, ordered Portuguese, English, Spanish, French, German,
    /// Italian. Every array must keep that length and order, because T picks a column purely by
    /// index. The courseHint and courseFooter entries contain a {0} placeholder that T leaves
    /// untouched, so callers must run the result through string.Format themselves. Keys are
    /// compared with the default case-sensitive string comparer.
    /// </summary>
    private static readonly Dictionary<string, string[]> entries = new Dictionary<string, string[]>
    {
        { "courseHint", new[] {
            "{0} pistas de corrida e uma arena de sobrevivência contra bots.",
            "{0} race courses and one survival arena against bots.",
            "{0} pistas de carreras y una arena de supervivencia contra bots.",
            "{0} circuits et une arène de survie contre des bots.",
            "{0} Rennstrecken und eine Überlebensarena gegen Bots.",
            "{0} piste da corsa e un'arena di sopravvivenza contro i bot." } },
        { "courseFooter", new[] {
            "{0} CORRIDAS  +  SOBREVIVÊNCIA", "{0} RACES  +  SURVIVAL",
            "{0} CARRERAS  +  SUPERVIVENCIA", "{0} COURSES  +  SURVIE",
            "{0} RENNEN  +  ÜBERLEBEN", "{0} CORSE  +  SOPRAVVIVENZA" } },
        { "title", new[] { "SOBREVIVÊNCIA HEX", "HEX SURVIVAL", "SUPERVIVENCIA HEX", "SURVIE HEX", "HEX-ÜBERLEBEN", "SOPRAVVIVENZA HEX" } },
        { "badge", new[] { "NOVA ARENA  •  SOBREVIVÊNCIA", "NEW ARENA  •  SURVIVAL", "NUEVA ARENA  •  SUPERVIVENCIA", "NOUVELLE ARÈNE  •  SURVIE", "NEUE ARENA  •  ÜBERLEBEN", "NUOVA ARENA  •  SOPRAVVIVENZA" } },
        { "description", new[] { "Pisos que desaparecem. O último de pé vence!", "Vanishing tiles. Last one standing wins!", "Casillas que desaparecen. ¡Gana el último en pie!", "Dalles éphémères. Le dernier debout gagne !", "Verschwindende Felder. Wer zuletzt steht, gewinnt!", "Caselle che scompaiono. Vince l'ultimo in piedi!" } },
        { "alive", new[] { "NA ARENA", "REMAINING", "EN LA ARENA", "EN JEU", "NOCH DABEI", "IN GARA" } },
        { "floor", new[] { "ANDAR", "FLOOR", "PISO", "ÉTAGE", "EBENE", "PIANO" } },
        { "go", new[] { "VAI!", "GO!", "¡YA!", "PARTEZ !", "LOS!", "VIA!" } },
        { "hint", new[] { "PISOU, ACENDEU... CORRA!", "STEP, GLOW... KEEP MOVING!", "PISA, BRILLA... ¡CORRE!", "ÇA S'ALLUME... BOUGEZ !", "ES LEUCHTET... LAUF WEITER!", "SI ILLUMINA... CORRI!" } },
        { "eliminated", new[] { "ELIMINADO", "ELIMINATED", "ELIMINADO", "ÉLIMINÉ", "AUSGESCHIEDEN", "ELIMINATO" } },
        { "watching", new[] { "ASSISTINDO", "WATCHING", "OBSERVANDO", "OBSERVATION", "ZUSCHAUEN", "OSSERVANDO" } },
        { "switch", new[] { "Q / E ou ← / → para trocar", "Q / E or ← / → to switch", "Q / E o ← / → para cambiar", "Q / E ou ← / → pour changer", "Q / E oder ← / → zum Wechseln", "Q / E o ← / → per cambiare" } },
        { "victory", new[] { "VOCÊ VENCEU!", "YOU WIN!", "¡GANASTE!", "VOUS GAGNEZ !", "DU GEWINNST!", "HAI VINTO!" } },
        { "winner", new[] { "VENCEDOR", "WINNER", "GANADOR", "VAINQUEUR", "SIEGER", "VINCITORE" } },
        { "draw", new[] { "EMPATE!", "DRAW!", "¡EMPATE!", "ÉGALITÉ !", "UNENTSCHIEDEN!", "PAREGGIO!" } },
        { "drawHint", new[] {
            "Os últimos caíram juntos. Vamos de novo?", "The last players fell together. Another round?",
            "Los últimos cayeron juntos. ¿Otra ronda?", "Les derniers sont tombés ensemble. On rejoue ?",
            "Die Letzten fielen gleichzeitig. Noch eine Runde?", "Gli ultimi sono caduti insieme. Un'altra partita?" } },
        { "again", new[] { "JOGAR DE NOVO", "PLAY AGAIN", "JUGAR DE NUEVO", "REJOUER", "NOCHMAL SPIELEN", "GIOCA ANCORA" } },
        { "pause", new[] { "PAUSADO", "PAUSED", "PAUSA", "PAUSE", "PAUSIERT", "PAUSA" } },
        { "continue", new[] { "CONTINUAR", "RESUME", "CONTINUAR", "CONTINUER", "FORTSETZEN", "CONTINUA" } },
        { "menu", new[] { "VOLTAR AO MENU", "BACK TO MENU", "VOLVER AL MENÚ", "RETOUR AU MENU", "ZURÜCK ZUM MENÜ", "TORNA AL MENU" } },
        { "local", new[] { "PARTIDA LOCAL COM BOTS", "LOCAL MATCH WITH BOTS", "PARTIDA LOCAL CON BOTS", "PARTIE LOCALE AVEC BOTS", "LOKALES SPIEL MIT BOTS", "PARTITA LOCALE CON BOT" } }
    };

    /// <summary>
    /// Looks up a key and returns the string from the column matching the active language. It reads
    /// only L10n.Active and never consults the main menu's own string tables.
    /// </summary>
    public static string T(string key)
    {
        // Runs before the lookup so that L10n.Active is read only after L10n has been initialised.
        L10n.Initialize();
        // An unknown key comes back unchanged, so a missing entry shows up as its raw key instead
        // of throwing or returning null.
        if (!entries.TryGetValue(key, out string[] translated)) return key;
        // The column is the numeric value of L10n.Active clamped to 0–5. A value of 7 therefore
        // reads column 5, and -1 reads column 0.
        return translated[Math.Max(0, Math.Min(5, (int)L10n.Active))];
    }
}
