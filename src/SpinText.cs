/*
 * Looks up text for the wheel and store screens by key, one translation per language slot. Keys
 * missing here fall through to CharacterText. A key present in both tables is answered from this
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no state apart from the read-only table, so T needs no setup before use.
/// </summary>
public static class SpinText
{
    /// <summary>
    /// Each row holds six strings in the order Portuguese, English, Spanish, French, German,
    /// Italian. The slot index is the integer value of L10n.Active, so rows must follow that enum's
    /// numbering. Adding a language means appending a string to every row; a row shorter than the
    /// active slot shows English instead. Rarity rows use the RewardRarity member names and ability
    /// rows use the ids KnownAbility accepts, so those values work directly as keys.
    /// </summary>
    private static readonly Dictionary<string, string[]> words = new Dictionary<string, string[]>
    {
        {"title",new[]{"ROLETAS","LUCKY WHEELS","RULETAS","ROUES","GLÜCKSRÄDER","RUOTE"}},
        {"skins",new[]{"SKINS","SKINS","SKINS","SKINS","SKINS","SKIN"}},
        {"abilities",new[]{"HABILIDADES","ABILITIES","HABILIDADES","CAPACITÉS","FÄHIGKEITEN","ABILITÀ"}},
        {"subtitle",new[]{"Um giro grátis em cada roleta por dia. Sem acumular.","One free spin per wheel each day. No stacking.","Un giro gratis por ruleta al día. No se acumulan.","Un tour gratuit par roue et par jour. Non cumulable.","Ein Gratisdreh pro Rad täglich. Nicht ansparbar.","Un giro gratis per ruota al giorno. Non cumulabili."}},
        {"reset",new[]{"Renova à 00:00 de Brasília (UTC−3)","Resets at 00:00 Brasília (UTC−3)","Se renueva a las 00:00 Brasilia (UTC−3)","Réinitialisation à 00:00 Brasilia (UTC−3)","Erneuert um 00:00 Brasília (UTC−3)","Si rinnova alle 00:00 Brasilia (UTC−3)"}},
        {"spin",new[]{"GIRAR GRÁTIS","FREE SPIN","GIRO GRATIS","TOUR GRATUIT","GRATIS DREHEN","GIRA GRATIS"}},
        {"spinning",new[]{"GIRANDO...","SPINNING...","GIRANDO...","EN COURS...","DREHT...","IN CORSO..."}},
        {"tomorrow",new[]{"NOVO GIRO EM","NEXT SPIN IN","NUEVO GIRO EN","PROCHAIN TOUR DANS","NÄCHSTER DREH IN","PROSSIMO GIRO TRA"}},
        {"chances",new[]{"PRÊMIOS E CHANCES","REWARDS & ODDS","PREMIOS Y PROBABILIDADES","GAINS ET PROBABILITÉS","PREISE & CHANCEN","PREMI E PROBABILITÀ"}},
        {"Common",new[]{"COMUM","COMMON","COMÚN","COMMUN","GEWÖHNLICH","COMUNE"}},
        {"Rare",new[]{"RARA","RARE","RARA","RARE","SELTEN","RARA"}},
        {"Legendary",new[]{"LENDÁRIA","LEGENDARY","LEGENDARIA","LÉGENDAIRE","LEGENDÄR","LEGGENDARIA"}},
        {"Pro",new[]{"PRO","PRO","PRO","PRO","PRO","PRO"}},
        {"trip",new[]{"RASTEIRA","LEG SWEEP","BARRIDO","BALAYETTE","BEINFEGER","SGAMBETTO"}},
        {"push",new[]{"EMPURRÃO","SHOVE","EMPUJÓN","POUSSÉE","SCHUBS","SPINTA"}},
        {"soon",new[]{"EM DESENVOLVIMENTO","IN DEVELOPMENT","EN DESARROLLO","EN DÉVELOPPEMENT","IN ENTWICKLUNG","IN SVILUPPO"}},
        {"reserved",new[]{"RESERVADA","RESERVED","RESERVADA","RÉSERVÉE","RESERVIERT","RISERVATA"}},
        {"abilityNotice",new[]{"Prévia: os giros reservam habilidades. Rasteira e empurrão ainda não funcionam nas partidas.","Preview: spins reserve abilities. Leg sweep and shove are not playable yet.","Vista previa: los giros reservan habilidades. Barrido y empujón aún no funcionan en las partidas.","Aperçu : les tours réservent des capacités. Balayette et poussée ne sont pas encore jouables.","Vorschau: Drehs reservieren Fähigkeiten. Beinfeger und Schubs sind noch nicht spielbar.","Anteprima: i giri riservano abilità. Sgambetto e spinta non sono ancora giocabili."}},
        {"new",new[]{"NOVO DESBLOQUEIO!","NEW UNLOCK!","¡NUEVO DESBLOQUEO!","NOUVEAU DÉBLOCAGE !","NEU FREIGESCHALTET!","NUOVO SBLOCCO!"}},
        {"duplicate",new[]{"REPETIDA → MOEDAS","DUPLICATE → COINS","REPETIDA → MONEDAS","DOUBLON → PIÈCES","DOPPELT → MÜNZEN","DOPPIONE → MONETE"}},
        {"duplicateHint",new[]{"Repetida: +{0} moedas","Duplicate: +{0} coins","Repetida: +{0} monedas","Doublon : +{0} pièces","Doppelt: +{0} Münzen","Doppione: +{0} monete"}},
        {"oddsNote",new[]{"As chances estão na lista; as fatias são ilustrativas. Salvo apenas neste dispositivo.","Odds are listed here; wheel slices are illustrative. Saved on this device only.","Las probabilidades están en la lista; las secciones son ilustrativas. Guardado solo en este dispositivo.","Probabilités dans la liste ; secteurs illustratifs. Sauvegarde locale uniquement.","Chancen siehe Liste; Radsegmente sind illustrativ. Nur lokal gespeichert.","Probabilità nell'elenco; settori illustrativi. Salvataggio solo locale."}},
        {"go",new[]{"VER ROLETAS","VIEW WHEELS","VER RULETAS","VOIR LES ROUES","ZU DEN RÄDERN","VEDI RUOTE"}},
        {"store",new[]{"MOEDAS E BOOSTS","COINS & BOOSTS","MONEDAS Y BOOSTS","PIÈCES ET BOOSTS","MÜNZEN & BOOSTS","MONETE E BOOST"}},
        {"storeNote",new[]{"Prévia da loja. Sem cobrança real. Skins e habilidades ficam nas roletas.","Store preview. No real charges. Find skins and abilities in the wheels.","Vista previa de tienda. Sin cobros reales. Skins y habilidades en las ruletas.","Aperçu de la boutique. Aucun paiement réel. Skins et capacités dans les roues.","Shop-Vorschau. Keine echten Zahlungen. Skins und Fähigkeiten in den Rädern.","Anteprima negozio. Nessun pagamento reale. Skin e abilità nelle ruote."}},
        {"coinPack",new[]{"PACOTE DE MOEDAS","COIN PACK","PAQUETE DE MONEDAS","PACK DE PIÈCES","MÜNZPAKET","PACCHETTO MONETE"}},
        {"boost",new[]{"BOOST DE RECOMPENSAS","REWARD BOOST","BOOST DE RECOMPENSAS","BOOST DE RÉCOMPENSES","BELOHNUNGSBOOST","BOOST RICOMPENSE"}},
        {"storeFuture",new[]{"Disponível após a integração de pagamentos e servidor.","Available after payment and server integration.","Disponible tras integrar pagos y servidor.","Disponible après intégration des paiements et du serveur.","Nach Zahlungs- und Serverintegration verfügbar.","Disponibile dopo l'integrazione di pagamenti e server."}},
        {"error",new[]{"Não foi possível salvar o giro. Tente novamente.","Could not save the spin. Please try again.","No se pudo guardar el giro. Inténtalo de nuevo.","Impossible d'enregistrer le tour. Réessayez.","Dreh konnte nicht gespeichert werden. Erneut versuchen.","Impossibile salvare il giro. Riprova."}}
    };
    /// <summary>
    /// Returns plain text except for duplicateHint, whose {0} placeholder must be filled with the
    /// coin amount, for example through string.Format. Keys in this table always yield a non-null
    /// string, because every row is filled and the index is guarded.
    /// </summary>
    public static string T(string key)
    {
        string[] values;
        // Unknown keys are passed on to CharacterText.T, so what they return depends on that
        // method.
        if (!words.TryGetValue(key, out values)) return CharacterText.T(key);
        // The cast gives the enum's underlying value; negative or undefined values are caught by
        // the range check below.
        int i = (int)L10n.Active;
        // Out-of-range slots fall back to index 1, the English column; with six entries per row, a
        // slot of 6 returns the English text rather than throwing IndexOutOfRangeException.
        return values[i >= 0 && i < values.Length ? i : 1];
    }
}
