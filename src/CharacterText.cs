/*
 * Supplies localized strings for the character screen and the character shop from an in-memory
 * table that holds six translations per key. T looks a key up and picks the translation whose
 * position equals the integer value of L10n.Active. Any key the table lacks goes to L10n.T, so
 * this table sits on top of that general lookup and only needs keys for these screens. The table
 * is built once and is only read afterward.
 */
using System.Collections.Generic;

public static class CharacterText
{
    /// <summary>
    /// Every array is ordered Portuguese, English, Spanish, French, German, Italian, and T uses the
    /// position derived from L10n.Active to index it, so a new key needs its translations in this
    /// same order. All current arrays have six entries. Entries such as shop.price keep a {0}
    /// placeholder that T returns unfilled, so the count has to be formatted in afterward. A
    /// duplicate key in this initializer would throw when the class initializes, because collection
    /// initializers call Add.
    /// </summary>
    private static readonly Dictionary<string, string[]> text = new Dictionary<string, string[]>
    {
        {"characters.tab",new[]{"PERSONAGENS","CHARACTERS","PERSONAJES","PERSONNAGES","CHARAKTERE","PERSONAGGI"}},
        {"characters.title",new[]{"SEUS PERSONAGENS","YOUR CHARACTERS","TUS PERSONAJES","VOS PERSONNAGES","DEINE CHARAKTERE","I TUOI PERSONAGGI"}},
        {"characters.subtitle",new[]{"Escolha quem vai correr com você.","Choose who will race with you.","Elige quién correrá contigo.","Choisissez qui courra avec vous.","Wähle, wer mit dir ins Rennen geht.","Scegli chi correrà con te."}},
        {"characters.gelatinoso.name",new[]{"GELATINOSO","JELLY RUNNER","GELATINOSO","COUREUR GÉLATINEUX","GEL-LÄUFER","CORRIDORE GELATINOSO"}},
        {"characters.gelatinoso.description",new[]{"Seu primeiro corredor, pronto para qualquer desafio.","Your first runner, ready for every challenge.","Tu primer corredor, listo para cualquier desafío.","Votre premier coureur, prêt à relever tous les défis.","Dein erster Läufer, bereit für jede Herausforderung.","Il tuo primo corridore, pronto a ogni sfida."}},
        {"characters.cartoon-boy.name",new[]{"MENINO GAME","GAMER BOY","CHICO GAMER","GARÇON GAMER","GAMER-JUNGE","RAGAZZO GAMER"}},
        {"characters.cartoon-boy.description",new[]{"Um novo visual cheio de personalidade para a corrida.","A fresh look full of personality for the race.","Un nuevo estilo lleno de personalidad para la carrera.","Un nouveau look plein de personnalité pour la course.","Ein neuer Look voller Persönlichkeit fürs Rennen.","Un nuovo look pieno di personalità per la gara."}},
        {"characters.equip",new[]{"EQUIPAR","EQUIP","EQUIPAR","ÉQUIPER","AUSRÜSTEN","EQUIPAGGIA"}},
        {"characters.tiny-builder.name",new[]{"CONSTRUTOR","TINY BUILDER","CONSTRUCTOR","PETIT BÂTISSEUR","KLEINER BAUMEISTER","PICCOLO COSTRUTTORE"}},
        {"characters.tiny-doctor.name",new[]{"MÉDICO","DOCTOR","MÉDICO","MÉDECIN","ARZT","MEDICO"}},
        {"characters.tiny-doctor.description",new[]{"Jaleco e estetoscópio prontos para mais uma corrida.","Lab coat and stethoscope ready for another race.","Bata y estetoscopio listos para otra carrera.","Blouse et stéthoscope prêts pour une nouvelle course.","Kittel und Stethoskop bereit für das nächste Rennen.","Camice e stetoscopio pronti per una nuova gara."}},
        {"characters.tiny-builder.description",new[]{"Capacete ajustado e ferramentas prontas para a corrida.","Helmet on and tools ready for the race.","Casco puesto y herramientas listas para la carrera.","Casque en place et outils prêts pour la course.","Helm auf und Werkzeug bereit fürs Rennen.","Casco indossato e attrezzi pronti per la gara."}},
        {"characters.equipped",new[]{"EQUIPADO","EQUIPPED","EQUIPADO","ÉQUIPÉ","AUSGERÜSTET","EQUIPAGGIATO"}},
        {"characters.owned",new[]{"ADQUIRIDO","OWNED","ADQUIRIDO","ACQUIS","IM BESITZ","ACQUISTATO"}},
        {"characters.locked",new[]{"BLOQUEADO","LOCKED","BLOQUEADO","VERROUILLÉ","GESPERRT","BLOCCATO"}},
        {"characters.included",new[]{"INCLUÍDO","INCLUDED","INCLUIDO","INCLUS","ENTHALTEN","INCLUSO"}},
        {"characters.selected",new[]{"PERSONAGEM SELECIONADO","SELECTED CHARACTER","PERSONAJE SELECCIONADO","PERSONNAGE SÉLECTIONNÉ","GEWÄHLTER CHARAKTER","PERSONAGGIO SELEZIONATO"}},
        {"characters.go_shop",new[]{"VER NA LOJA","VIEW IN SHOP","VER EN TIENDA","VOIR EN BOUTIQUE","IM SHOP ANSEHEN","VEDI IN NEGOZIO"}},
        {"shop.title",new[]{"LOJA DE PERSONAGENS","CHARACTER SHOP","TIENDA DE PERSONAJES","BOUTIQUE DE PERSONNAGES","CHARAKTER-SHOP","NEGOZIO PERSONAGGI"}},
        {"shop.subtitle",new[]{"Desbloqueie novos visuais com suas moedas demo.","Unlock new looks with your demo coins.","Desbloquea nuevos estilos con tus monedas demo.","Débloquez de nouveaux looks avec vos pièces de démo.","Schalte neue Looks mit deinen Demo-Münzen frei.","Sblocca nuovi look con le tue monete demo."}},
        {"shop.demo_notice",new[]{"Loja demo local. Moedas fictícias, sem dinheiro real. Compras e seleção são salvas neste dispositivo.","Local demo shop. Fictional coins, no real money. Purchases and selection are saved on this device.","Tienda demo local. Monedas ficticias, sin dinero real. Las compras y la selección se guardan en este dispositivo.","Boutique de démo locale. Pièces fictives, sans argent réel. Les achats et la sélection sont enregistrés sur cet appareil.","Lokaler Demo-Shop. Fiktive Münzen, kein echtes Geld. Käufe und Auswahl werden auf diesem Gerät gespeichert.","Negozio demo locale. Monete fittizie, nessun denaro reale. Acquisti e selezione vengono salvati su questo dispositivo."}},
        {"shop.buy",new[]{"COMPRAR","BUY","COMPRAR","ACHETER","KAUFEN","ACQUISTA"}},
        {"shop.price",new[]{"{0} MOEDAS","{0} COINS","{0} MONEDAS","{0} PIÈCES","{0} MÜNZEN","{0} MONETE"}},
        {"shop.owned",new[]{"JÁ ADQUIRIDO","ALREADY OWNED","YA ADQUIRIDO","DÉJÀ ACQUIS","BEREITS IM BESITZ","GIÀ ACQUISTATO"}},
        {"shop.success",new[]{"Personagem desbloqueado!","Character unlocked!","¡Personaje desbloqueado!","Personnage débloqué !","Charakter freigeschaltet!","Personaggio sbloccato!"}},
        {"shop.already_owned",new[]{"Você já possui este personagem.","You already own this character.","Ya tienes este personaje.","Vous possédez déjà ce personnage.","Du besitzt diesen Charakter bereits.","Possiedi già questo personaggio."}},
        {"shop.insufficient_coins",new[]{"Moedas insuficientes.","Not enough coins.","No tienes suficientes monedas.","Pas assez de pièces.","Nicht genug Münzen.","Monete insufficienti."}},
        {"shop.unknown_character",new[]{"Personagem indisponível.","Character unavailable.","Personaje no disponible.","Personnage indisponible.","Charakter nicht verfügbar.","Personaggio non disponibile."}},
        {"common.back",new[]{"VOLTAR","BACK","VOLVER","RETOUR","ZURÜCK","INDIETRO"}},
        {"common.close",new[]{"FECHAR","CLOSE","CERRAR","FERMER","SCHLIESSEN","CHIUDI"}},
        {"common.coins",new[]{"MOEDAS","COINS","MONEDAS","PIÈCES","MÜNZEN","MONETE"}}
    };

    /// <summary>
    /// Resolves a key to text in the active language. A null key gives an empty string, and keys
    /// outside this table go to L10n.T. Known keys index their translation array by the active
    /// language's integer value, with English as the fallback.
    /// </summary>
    public static string T(string key)
    {
        if (key == null) return string.Empty;
        // Unknown keys, including misspelled ones, are not answered here, and L10n.T decides what
        // they return.
        if (!text.TryGetValue(key, out var v)) return L10n.T(key);
        // The enum's underlying number doubles as the column index, so reordering that enum would
        // shift every lookup in the table.
        int i = (int)L10n.Active;
        // Out-of-range positions fall back to index 1, the English column. For characters.tab, an
        // active value of 3 returns PERSONNAGES, while 6 or -1 returns CHARACTERS. An array with
        // fewer than two entries could not supply this fallback.
        return v[i >= 0 && i < v.Length ? i : 1];
    }
}
