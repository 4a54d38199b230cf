/*
 * Looks up the game's interface text by key in a six-language table and tracks which language is
 * in use, storing the player's choice in PlayerPrefs. State loads lazily: every public method and
 * property reaches Initialize before reading anything (QualityName does so through T). Initialize
 * reads the saved preference, turns a System choice into a concrete language through
 * Application.systemLanguage, and checks the whole table once. T then reads the active language's
 * column for a key, returning a bracketed placeholder or the English text when an entry is broken,
 * and logs each problem only once. Select changes the language at runtime and writes or clears the
 * saved preference, while LanguageName and QualityName build display labels on top of T.
 */
using UnityEngine;

/// <summary>
/// In-game text catalog. The System selection follows Application.systemLanguage.
/// </summary>
public static class L10n
{
    /// <summary>
    /// PlayerPrefs key that holds the chosen language as an int. Select deletes this key when
    /// System is chosen, so a missing key means "follow the device language" on the next
    /// Initialize.
    /// </summary>
    private const string PreferenceKey = "TumbleRush.Language";
    /// <summary>
    /// Guards Initialize so the PlayerPrefs read and the table check run once per load. Only
    /// ResetStatics clears it.
    /// </summary>
    private static bool initialized;
    /// <summary>
    /// What the player picked, which may be GameLanguage.System. It is kept apart from active so a
    /// settings screen can show "System default" while T reads a concrete language's column.
    /// </summary>
    private static GameLanguage selection = GameLanguage.System;
    /// <summary>
    /// The language whose column T reads. When selection is System, this holds the language
    /// resolved from the device. The English default only matters before Initialize runs, and every
    /// reader calls Initialize first.
    /// </summary>
    private static GameLanguage active = GameLanguage.English;
    /// <summary>
    /// Keys already reported by T, so a broken entry logs one error rather than one per frame or
    /// per call. A missing key is stored as the key itself, and an empty translation as
    /// "key:column", so an empty column and a missing key are tracked separately.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> ReportedMissingKeys =
        new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// Public list of choices for a language picker, with System first. Unlike NativeNames, it
    /// includes System, so its positions do not line up with the table columns. Index a column with
    /// (int)language, not with a position in this array.
    /// </summary>
    public static readonly GameLanguage[] Options =
    {
        GameLanguage.System,
        GameLanguage.Portuguese,
        GameLanguage.English,
        GameLanguage.Spanish,
        GameLanguage.French,
        GameLanguage.German,
        GameLanguage.Italian
    };

    /// <summary>
    /// Native display names for the concrete languages. This array's order sets the column order of
    /// every Text array, and its Length (6) is the count that T and ValidateCatalog require each
    /// entry to have. It is also the upper bound for a saved preference. The casts elsewhere rely
    /// on each language's enum value being its position here.
    /// </summary>
    private static readonly string[] NativeNames =
    {
        "Português (Brasil)",
        "English",
        "Español",
        "Français",
        "Deutsch",
        "Italiano"
    };

    /// <summary>
    /// Key-to-translations table. Each array must have exactly NativeNames.Length entries in the
    /// same order: Portuguese, English, Spanish, French, German, Italian. Because the collection
    /// initializer calls Add, a duplicate key throws when the class is first touched, which makes
    /// every L10n member unusable. Entries that contain {0}, {1} or {2} are composite-format
    /// templates that T returns unformatted, so callers must apply string.Format with the matching
    /// argument count.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string[]> Text =
        new System.Collections.Generic.Dictionary<string, string[]>()
    {
        { "language.system", new[] { "Automático (sistema)", "System default", "Automático (sistema)", "Automatique (système)", "Automatisch (System)", "Automatico (sistema)" } },
        { "language.label", new[] { "IDIOMA", "LANGUAGE", "IDIOMA", "LANGUE", "SPRACHE", "LINGUA" } },
        { "language.apply", new[] { "APLICAR", "APPLY", "APLICAR", "APPLIQUER", "ANWENDEN", "APPLICA" } },
        { "language.choose", new[] { "ESCOLHA O IDIOMA", "CHOOSE LANGUAGE", "ELIGE EL IDIOMA", "CHOISISSEZ LA LANGUE", "SPRACHE AUSWÄHLEN", "SCEGLI LA LINGUA" } },
        { "language.choose_hint", new[] { "Toque em uma opção. A mudança é aplicada imediatamente.", "Tap an option. The change is applied immediately.", "Toca una opción. El cambio se aplica inmediatamente.", "Touchez une option. Le changement est appliqué immédiatement.", "Tippe auf eine Option. Die Änderung wird sofort übernommen.", "Tocca un'opzione. La modifica viene applicata subito." } },
        { "language.detected", new[] { "Detectado", "Detected", "Detectado", "Détecté", "Erkannt", "Rilevato" } },
        { "language.changed_title", new[] { "IDIOMA ATUALIZADO", "LANGUAGE UPDATED", "IDIOMA ACTUALIZADO", "LANGUE MODIFIÉE", "SPRACHE AKTUALISIERT", "LINGUA AGGIORNATA" } },
        { "language.changed_body", new[] { "Sua escolha foi salva neste dispositivo. Ela continuará ativa até você selecionar \"Automático (sistema)\".", "Your choice was saved on this device. It will remain active until you select \"System default\".", "Tu elección se guardó en este dispositivo. Seguirá activa hasta que selecciones \"Automático (sistema)\".", "Votre choix est enregistré sur cet appareil. Il restera actif jusqu'à ce que vous sélectionniez \"Automatique (système)\".", "Deine Auswahl wurde auf diesem Gerät gespeichert. Sie bleibt aktiv, bis du \"Automatisch (System)\" auswählst.", "La scelta è stata salvata su questo dispositivo. Rimarrà attiva finché non selezioni \"Automatico (sistema)\"." } },
        { "language.changed_auto_body", new[] { "O jogo voltou a acompanhar o idioma deste dispositivo. Se o sistema mudar, o novo idioma será usado na próxima abertura.", "The game now follows this device's language. If the system language changes, the new language will be used the next time you open the game.", "El juego vuelve a seguir el idioma de este dispositivo. Si el sistema cambia, el nuevo idioma se usará la próxima vez que abras el juego.", "Le jeu suit à nouveau la langue de cet appareil. Si le système change, la nouvelle langue sera utilisée au prochain démarrage.", "Das Spiel folgt wieder der Gerätesprache. Wenn sich die Systemsprache ändert, wird sie beim nächsten Start verwendet.", "Il gioco segue di nuovo la lingua del dispositivo. Se la lingua di sistema cambia, verrà usata al prossimo avvio." } },
        { "common.ok", new[] { "ENTENDI", "OK", "ENTENDIDO", "COMPRIS", "VERSTANDEN", "HO CAPITO" } },
        { "common.on", new[] { "ATIVADA", "ON", "ACTIVADA", "ACTIVÉ", "AN", "ATTIVO" } },
        { "common.off", new[] { "DESATIVADA", "OFF", "DESACTIVADA", "DÉSACTIVÉ", "AUS", "DISATTIVO" } },

        { "splash.presents", new[] { "APRESENTA", "PRESENTS", "PRESENTA", "PRÉSENTE", "PRÄSENTIERT", "PRESENTA" } },
        { "tagline", new[] { "CORRA • DESVIE • VENÇA", "RUN • DODGE • WIN", "CORRE • ESQUIVA • GANA", "COUREZ • ÉVITEZ • GAGNEZ", "RENNEN • AUSWEICHEN • SIEGEN", "CORRI • SCHIVA • VINCI" } },
        { "menu.play", new[] { "JOGAR", "PLAY", "JUGAR", "JOUER", "SPIELEN", "GIOCA" } },
        { "menu.shop", new[] { "LOJA", "SHOP", "TIENDA", "BOUTIQUE", "SHOP", "NEGOZIO" } },
        { "menu.pass", new[] { "PASSE", "PASS", "PASE", "PASS", "PASS", "PASS" } },
        { "menu.settings", new[] { "CONFIGURAÇÕES", "SETTINGS", "AJUSTES", "PARAMÈTRES", "EINSTELLUNGEN", "IMPOSTAZIONI" } },
        { "menu.quit", new[] { "SAIR", "QUIT", "SALIR", "QUITTER", "BEENDEN", "ESCI" } },
        { "menu.concept", new[] { "MENU CONCEITO", "CONCEPT MENU", "MENÚ CONCEPTUAL", "MENU CONCEPT", "KONZEPTMENÜ", "MENU CONCEPT" } },
        { "menu.early_access", new[] { "ACESSO ANTECIPADO", "EARLY ACCESS", "ACCESO ANTICIPADO", "ACCÈS ANTICIPÉ", "EARLY ACCESS", "ACCESSO ANTICIPATO" } },

        { "lobby.label", new[] { "LOBBY", "LOBBY", "LOBBY", "LOBBY", "LOBBY", "LOBBY" } },
        { "lobby.ready", new[] { "PRONTO PARA CORRER?", "READY TO RACE?", "¿LISTO PARA CORRER?", "PRÊT À COURIR ?", "BEREIT FÜRS RENNEN?", "PRONTO A CORRERE?" } },
        { "lobby.local_player", new[] { "JOGADOR LOCAL", "LOCAL PLAYER", "JUGADOR LOCAL", "JOUEUR LOCAL", "LOKALER SPIELER", "GIOCATORE LOCALE" } },
        { "lobby.default_character", new[] { "PERSONAGEM PADRÃO", "DEFAULT CHARACTER", "PERSONAJE PREDETERMINADO", "PERSONNAGE PAR DÉFAUT", "STANDARDCHARAKTER", "PERSONAGGIO PREDEFINITO" } },
        { "lobby.status_ready", new[] { "PRONTO", "READY", "LISTO", "PRÊT", "BEREIT", "PRONTO" } },
        { "lobby.coins", new[] { "MOEDAS", "COINS", "MONEDAS", "PIÈCES", "MÜNZEN", "MONETE" } },
        { "lobby.gems", new[] { "CRISTAIS", "GEMS", "GEMAS", "GEMMES", "JUWELEN", "GEMME" } },
        { "lobby.level", new[] { "NÍVEL", "LEVEL", "NIVEL", "NIVEAU", "STUFE", "LIVELLO" } },
        { "lobby.trophies", new[] { "TROFÉUS", "TROPHIES", "TROFEOS", "TROPHÉES", "TROPHÄEN", "TROFEI" } },
        { "lobby.selected_mode", new[] { "MODO SELECIONADO", "SELECTED MODE", "MODO SELECCIONADO", "MODE SÉLECTIONNÉ", "AUSGEWÄHLTER MODUS", "MODALITÀ SELEZIONATA" } },
        { "lobby.choose_mode", new[] { "CLIQUE PARA ESCOLHER", "CLICK TO CHOOSE", "PULSA PARA ELEGIR", "CLIQUEZ POUR CHOISIR", "ZUM AUSWÄHLEN KLICKEN", "CLICCA PER SCEGLIERE" } },
        { "lobby.template_preview", new[] { "PRÉVIA DO TEMPLATE", "TEMPLATE PREVIEW", "VISTA PREVIA DEL TEMPLATE", "APERÇU DU MODÈLE", "TEMPLATE-VORSCHAU", "ANTEPRIMA TEMPLATE" } },
        { "profile.title", new[] { "PERFIL DO JOGADOR", "PLAYER PROFILE", "PERFIL DEL JUGADOR", "PROFIL DU JOUEUR", "SPIELERPROFIL", "PROFILO GIOCATORE" } },
        { "profile.subtitle", new[] { "Personalize seu nome e escolha um avatar para o lobby.", "Customize your name and choose an avatar for the lobby.", "Personaliza tu nombre y elige un avatar para el lobby.", "Personnalisez votre nom et choisissez un avatar pour le lobby.", "Passe deinen Namen an und wähle einen Avatar für die Lobby.", "Personalizza il nome e scegli un avatar per la lobby." } },
        { "profile.preview", new[] { "PRÉVIA DO PERFIL", "PROFILE PREVIEW", "VISTA PREVIA DEL PERFIL", "APERÇU DU PROFIL", "PROFILVORSCHAU", "ANTEPRIMA PROFILO" } },
        { "profile.player_name", new[] { "NOME DO JOGADOR", "PLAYER NAME", "NOMBRE DEL JUGADOR", "NOM DU JOUEUR", "SPIELERNAME", "NOME GIOCATORE" } },
        { "profile.name_hint", new[] { "Use até 16 caracteres.", "Use up to 16 characters.", "Usa hasta 16 caracteres.", "Utilisez jusqu'à 16 caractères.", "Verwende bis zu 16 Zeichen.", "Usa fino a 16 caratteri." } },
        { "profile.choose_avatar", new[] { "ESCOLHA O AVATAR", "CHOOSE AN AVATAR", "ELIGE UN AVATAR", "CHOISISSEZ UN AVATAR", "AVATAR AUSWÄHLEN", "SCEGLI UN AVATAR" } },
        { "profile.local_save", new[] { "Nome e avatar ficam salvos neste dispositivo. A conta online será conectada depois.", "Name and avatar are saved on this device. The online account will be connected later.", "El nombre y el avatar se guardan en este dispositivo. La cuenta online se conectará después.", "Le nom et l'avatar sont enregistrés sur cet appareil. Le compte en ligne sera connecté plus tard.", "Name und Avatar werden auf diesem Gerät gespeichert. Das Online-Konto wird später verbunden.", "Nome e avatar vengono salvati su questo dispositivo. L'account online verrà collegato in seguito." } },
        { "profile.cancel", new[] { "CANCELAR", "CANCEL", "CANCELAR", "ANNULER", "ABBRECHEN", "ANNULLA" } },
        { "profile.save", new[] { "SALVAR PERFIL", "SAVE PROFILE", "GUARDAR PERFIL", "ENREGISTRER", "PROFIL SPEICHERN", "SALVA PROFILO" } },

        { "shop.title", new[] { "LOJA DE PERSONAGENS", "CHARACTER SHOP", "TIENDA DE PERSONAJES", "BOUTIQUE DE PERSONNAGES", "CHARAKTER-SHOP", "NEGOZIO PERSONAGGI" } },
        { "shop.body", new[] { "Estrutura visual pronta para catálogo, raridades, moedas e futuras ofertas do servidor.", "Visual structure ready for the catalog, rarities, currencies, and future server offers.", "Estructura visual lista para catálogo, rarezas, monedas y futuras ofertas del servidor.", "Structure visuelle prête pour le catalogue, les raretés, les monnaies et les futures offres serveur.", "Visuelle Struktur für Katalog, Seltenheiten, Währungen und zukünftige Serverangebote vorbereitet.", "Struttura visiva pronta per catalogo, rarità, valute e future offerte del server." } },
        { "shop.featured", new[] { "DESTAQUES DA LOJA", "SHOP HIGHLIGHTS", "DESTACADOS DE LA TIENDA", "SÉLECTION DE LA BOUTIQUE", "SHOP-HIGHLIGHTS", "IN EVIDENZA" } },
        { "shop.equipped", new[] { "EQUIPADO", "EQUIPPED", "EQUIPADO", "ÉQUIPÉ", "AUSGERÜSTET", "EQUIPAGGIATO" } },
        { "shop.preview_only", new[] { "PRÉVIA", "PREVIEW", "VISTA PREVIA", "APERÇU", "VORSCHAU", "ANTEPRIMA" } },
        { "shop.item.default", new[] { "GELATINOSO", "JELLY RUNNER", "GELATINOSO", "COUREUR GÉLATINEUX", "GEL-LÄUFER", "CORRIDORE GELATINOSO" } },
        { "shop.item.sprinter", new[] { "VELOCISTA NEON", "NEON SPRINTER", "VELOCISTA NEÓN", "SPRINTEUR NÉON", "NEON-SPRINTER", "VELOCISTA NEON" } },
        { "shop.item.galactic", new[] { "GALÁCTICO RARO", "RARE GALACTIC", "GALÁCTICO RARO", "GALACTIQUE RARE", "SELTENER GALAKTIKER", "GALATTICO RARO" } },

        { "pass.title", new[] { "PASSE DA TEMPORADA", "SEASON PASS", "PASE DE TEMPORADA", "PASS SAISONNIER", "SAISONPASS", "PASS STAGIONALE" } },
        { "pass.season", new[] { "TEMPORADA DEMO 00", "DEMO SEASON 00", "TEMPORADA DEMO 00", "SAISON DÉMO 00", "DEMO-SAISON 00", "STAGIONE DEMO 00" } },
        { "pass.body", new[] { "Tela preparada para níveis, trilha gratuita, trilha premium e recompensas configuradas pelo servidor.", "Screen prepared for levels, free track, premium track, and server-configured rewards.", "Pantalla preparada para niveles, ruta gratuita, ruta premium y recompensas configuradas por el servidor.", "Écran préparé pour les niveaux, la voie gratuite, la voie premium et les récompenses configurées par le serveur.", "Ansicht für Stufen, kostenlose Strecke, Premium-Strecke und serverseitige Belohnungen vorbereitet.", "Schermata pronta per livelli, percorso gratuito, percorso premium e ricompense configurate dal server." } },
        { "pass.season_name", new[] { "CIRCUITO NEON", "NEON CIRCUIT", "CIRCUITO NEÓN", "CIRCUIT NÉON", "NEON-PARCOURS", "CIRCUITO NEON" } },
        { "pass.tagline", new[] { "Corra, cumpra missões e domine a temporada.", "Race, complete missions, and rule the season.", "Corre, completa misiones y domina la temporada.", "Courez, accomplissez des missions et dominez la saison.", "Renne, erfülle Missionen und dominiere die Saison.", "Corri, completa le missioni e domina la stagione." } },
        { "pass.ends_in", new[] { "TERMINA EM 28 DIAS", "ENDS IN 28 DAYS", "TERMINA EN 28 DÍAS", "SE TERMINE DANS 28 JOURS", "ENDET IN 28 TAGEN", "TERMINA TRA 28 GIORNI" } },
        { "pass.current_level", new[] { "NÍVEL ATUAL", "CURRENT LEVEL", "NIVEL ACTUAL", "NIVEAU ACTUEL", "AKTUELLE STUFE", "LIVELLO ATTUALE" } },
        { "pass.xp", new[] { "XP DA TEMPORADA", "SEASON XP", "XP DE TEMPORADA", "XP DE SAISON", "SAISON-XP", "XP STAGIONE" } },
        { "pass.rewards", new[] { "RECOMPENSAS", "REWARDS", "RECOMPENSAS", "RÉCOMPENSES", "BELOHNUNGEN", "RICOMPENSE" } },
        { "pass.missions", new[] { "MISSÕES", "MISSIONS", "MISIONES", "MISSIONS", "MISSIONEN", "MISSIONI" } },
        { "pass.track", new[] { "TRILHA", "TRACK", "RUTA", "VOIE", "PFAD", "PERCORSO" } },
        { "pass.final_reward", new[] { "RECOMPENSA FINAL", "FINAL REWARD", "RECOMPENSA FINAL", "RÉCOMPENSE FINALE", "FINALE BELOHNUNG", "RICOMPENSA FINALE" } },
        { "pass.unlock_premium", new[] { "DESBLOQUEAR PASSE PLUS", "UNLOCK PASS PLUS", "DESBLOQUEAR PASE PLUS", "DÉBLOQUER LE PASS PLUS", "PASS PLUS FREISCHALTEN", "SBLOCCA PASS PLUS" } },
        { "pass.status.locked", new[] { "BLOQUEADO", "LOCKED", "BLOQUEADO", "VERROUILLÉ", "GESPERRT", "BLOCCATO" } },
        { "pass.status.preview", new[] { "PRÉVIA", "PREVIEW", "VISTA PREVIA", "APERÇU", "VORSCHAU", "ANTEPRIMA" } },
        { "pass.preview_only", new[] { "Prévia visual do sistema de passe. Progresso, compra e resgate serão ativados com o servidor.", "Visual preview of the pass system. Progress, purchases, and claiming will activate with the server.", "Vista previa visual del sistema de pase. El progreso, las compras y los reclamos se activarán con el servidor.", "Aperçu visuel du système de pass. La progression, les achats et les réclamations seront activés avec le serveur.", "Visuelle Vorschau des Pass-Systems. Fortschritt, Käufe und Abholung werden mit dem Server aktiviert.", "Anteprima visiva del sistema pass. Progressi, acquisti e riscatti saranno attivati con il server." } },
        { "pass.progress", new[] { "PROGRESSO DO PASSE", "PASS PROGRESS", "PROGRESO DEL PASE", "PROGRESSION DU PASS", "PASS-FORTSCHRITT", "PROGRESSO PASS" } },
        { "pass.free", new[] { "GRÁTIS", "FREE", "GRATIS", "GRATUIT", "KOSTENLOS", "GRATIS" } },
        { "pass.premium", new[] { "PREMIUM", "PREMIUM", "PREMIUM", "PREMIUM", "PREMIUM", "PREMIUM" } },
        { "pass.reward.coins", new[] { "MOEDAS", "COINS", "MONEDAS", "PIÈCES", "MÜNZEN", "MONETE" } },
        { "pass.reward.gems", new[] { "CRISTAIS", "GEMS", "GEMAS", "GEMMES", "JUWELEN", "GEMME" } },
        { "pass.reward.trail", new[] { "RASTRO NEON", "NEON TRAIL", "RASTRO NEÓN", "TRAÎNÉE NÉON", "NEON-SPUR", "SCIA NEON" } },
        { "pass.reward.emote", new[] { "EMOTE ÉPICO", "EPIC EMOTE", "EMOTE ÉPICO", "EMOTE ÉPIQUE", "EPISCHES EMOTE", "EMOTE EPICA" } },
        { "pass.reward.skin", new[] { "SKIN RARA", "RARE SKIN", "SKIN RARA", "SKIN RARE", "SELTENER SKIN", "SKIN RARA" } },
        { "pass.level", new[] { "NÍVEL", "LEVEL", "NIVEL", "NIVEAU", "STUFE", "LIVELLO" } },

        { "common.soon", new[] { "EM BREVE", "COMING SOON", "PRÓXIMAMENTE", "BIENTÔT", "BALD VERFÜGBAR", "PROSSIMAMENTE" } },
        { "mode.choose", new[] { "ESCOLHA O MODO", "CHOOSE A MODE", "ELIGE UN MODO", "CHOISISSEZ UN MODE", "MODUS AUSWÄHLEN", "SCEGLI UNA MODALITÀ" } },
        { "mode.choose_hint", new[] { "Escolha como você quer entrar na disputa.", "Choose how you want to enter the competition.", "Elige cómo quieres entrar en la competición.", "Choisissez comment participer à la compétition.", "Wähle, wie du am Wettbewerb teilnehmen möchtest.", "Scegli come vuoi entrare nella competizione." } },
        { "mode.training.title", new[] { "TREINAMENTO LOCAL", "LOCAL TRAINING", "ENTRENAMIENTO LOCAL", "ENTRAÎNEMENT LOCAL", "LOKALES TRAINING", "ALLENAMENTO LOCALE" } },
        { "mode.training.body", new[] { "Jogue agora a pista tutorial diretamente neste dispositivo.", "Play the tutorial course on this device now.", "Juega ahora la pista tutorial directamente en este dispositivo.", "Jouez maintenant au parcours tutoriel sur cet appareil.", "Spiele jetzt den Tutorial-Parcours auf diesem Gerät.", "Gioca ora il percorso tutorial su questo dispositivo." } },
        { "mode.bots.title", new[] { "CONTRA BOTS", "VS BOTS", "CONTRA BOTS", "CONTRE DES BOTS", "GEGEN BOTS", "CONTRO I BOT" } },
        { "mode.bots.body", new[] { "Partidas locais contra adversários controlados pelo jogo.", "Local matches against game-controlled opponents.", "Partidas locales contra rivales controlados por el juego.", "Matchs locaux contre des adversaires contrôlés par le jeu.", "Lokale Partien gegen computergesteuerte Gegner.", "Partite locali contro avversari controllati dal gioco." } },
        { "mode.bots.notice", new[] { "Os bots serão ativados quando a inteligência dos adversários e as regras de partida estiverem prontas.", "Bots will be enabled when opponent AI and match rules are ready.", "Los bots se activarán cuando la inteligencia de los rivales y las reglas estén listas.", "Les bots seront activés lorsque leur intelligence et les règles de match seront prêtes.", "Bots werden aktiviert, sobald Gegner-KI und Spielregeln fertig sind.", "I bot saranno attivati quando l'intelligenza degli avversari e le regole saranno pronte." } },
        { "mode.lan.title", new[] { "REDE LOCAL", "LOCAL NETWORK", "RED LOCAL", "RÉSEAU LOCAL", "LOKALES NETZWERK", "RETE LOCALE" } },
        { "mode.lan.body", new[] { "Jogue com amigos conectados à mesma rede Wi-Fi.", "Play with friends connected to the same Wi-Fi network.", "Juega con amigos conectados a la misma red Wi-Fi.", "Jouez avec des amis connectés au même réseau Wi-Fi.", "Spiele mit Freunden im selben WLAN-Netzwerk.", "Gioca con amici connessi alla stessa rete Wi-Fi." } },
        { "mode.lan.notice", new[] { "A sala pela rede Wi-Fi será ativada depois que a sincronização entre dispositivos estiver pronta.", "Wi-Fi rooms will be enabled after device synchronization is ready.", "Las salas por Wi-Fi se activarán cuando la sincronización entre dispositivos esté lista.", "Les salons Wi-Fi seront activés lorsque la synchronisation entre appareils sera prête.", "WLAN-Räume werden aktiviert, sobald die Gerätesynchronisierung fertig ist.", "Le stanze Wi-Fi saranno attivate quando la sincronizzazione tra dispositivi sarà pronta." } },
        { "mode.online.title", new[] { "ONLINE CASUAL", "CASUAL ONLINE", "ONLINE CASUAL", "EN LIGNE CASUAL", "ONLINE CASUAL", "ONLINE CASUAL" } },
        { "mode.online.body", new[] { "Partidas pela internet sem afetar sua classificação.", "Internet matches that do not affect your ranking.", "Partidas por internet que no afectan tu clasificación.", "Matchs en ligne sans incidence sur votre classement.", "Online-Partien ohne Einfluss auf deine Rangliste.", "Partite online che non influenzano la classifica." } },
        { "mode.online.notice", new[] { "O modo online será liberado após a integração com os servidores de conta e partida.", "Online play will open after account and match servers are integrated.", "El modo online se abrirá tras integrar los servidores de cuentas y partidas.", "Le mode en ligne sera ouvert après l'intégration des serveurs de compte et de match.", "Der Online-Modus wird nach der Integration von Konto- und Match-Servern freigeschaltet.", "La modalità online sarà aperta dopo l'integrazione dei server account e partita." } },
        { "mode.ranked.title", new[] { "RANQUEADO", "RANKED", "CLASIFICATORIO", "CLASSÉ", "RANGLISTE", "CLASSIFICATA" } },
        { "mode.ranked.body", new[] { "Dispute pontos e posições em classificações por temporada.", "Compete for points and positions in seasonal rankings.", "Compite por puntos y posiciones en clasificaciones de temporada.", "Disputez des points et des places dans les classements saisonniers.", "Kämpfe um Punkte und Plätze in saisonalen Ranglisten.", "Competi per punti e posizioni nelle classifiche stagionali." } },
        { "mode.ranked.notice", new[] { "O ranqueado ficará bloqueado até existirem servidor, contas, matchmaking e ranking persistente.", "Ranked play will remain locked until servers, accounts, matchmaking, and persistent rankings exist.", "El modo clasificatorio seguirá bloqueado hasta disponer de servidores, cuentas, emparejamiento y ranking persistente.", "Le mode classé restera verrouillé jusqu'à la mise en place des serveurs, comptes, matchmaking et classements persistants.", "Ranglistenpartien bleiben gesperrt, bis Server, Konten, Matchmaking und dauerhafte Ranglisten verfügbar sind.", "La modalità classificata resterà bloccata finché non saranno disponibili server, account, matchmaking e classifiche persistenti." } },
        { "mode.status.available", new[] { "DISPONÍVEL", "AVAILABLE", "DISPONIBLE", "DISPONIBLE", "VERFÜGBAR", "DISPONIBILE" } },
        { "mode.status.development", new[] { "EM DESENVOLVIMENTO", "IN DEVELOPMENT", "EN DESARROLLO", "EN DÉVELOPPEMENT", "IN ENTWICKLUNG", "IN SVILUPPO" } },
        { "mode.status.wifi", new[] { "MESMO WI-FI", "SAME WI-FI", "MISMO WI-FI", "MÊME WI-FI", "GLEICHES WLAN", "STESSO WI-FI" } },
        { "mode.status.server", new[] { "SERVIDOR NECESSÁRIO", "SERVER REQUIRED", "REQUIERE SERVIDOR", "SERVEUR REQUIS", "SERVER ERFORDERLICH", "SERVER NECESSARIO" } },
        { "mode.status.locked", new[] { "BLOQUEADO", "LOCKED", "BLOQUEADO", "VERROUILLÉ", "GESPERRT", "BLOCCATO" } },

        { "course.choose", new[] { "ESCOLHA A FASE", "CHOOSE A COURSE", "ELIGE LA PISTA", "CHOISISSEZ LE PARCOURS", "STRECKE AUSWÄHLEN", "SCEGLI IL PERCORSO" } },
        { "course.choose_hint", new[] { "Cinco pistas offline prontas para corridas contra os bots.", "Five offline courses ready for races against bots.", "Cinco pistas offline listas para carreras contra bots.", "Cinq parcours hors ligne prêts pour affronter les bots.", "Fünf Offline-Strecken für Rennen gegen Bots.", "Cinque percorsi offline pronti per gare contro i bot." } },
        { "course.number", new[] { "FASE {0}", "COURSE {0}", "PISTA {0}", "PARCOURS {0}", "STRECKE {0}", "PERCORSO {0}" } },
        { "course.status.ready", new[] { "PRONTA", "READY", "LISTA", "PRÊT", "BEREIT", "PRONTO" } },
        { "course.0.title", new[] { "CIRCUITO NEON", "NEON CIRCUIT", "CIRCUITO NEÓN", "CIRCUIT NÉON", "NEON-PARCOURS", "CIRCUITO NEON" } },
        { "course.0.body", new[] { "Pista equilibrada com barras giratórias, saltos e plataformas móveis.", "A balanced course with spinning bars, jumps, and moving platforms.", "Pista equilibrada con barras giratorias, saltos y plataformas móviles.", "Un parcours équilibré avec barres tournantes, sauts et plateformes mobiles.", "Eine ausgewogene Strecke mit Drehstangen, Sprüngen und beweglichen Plattformen.", "Un percorso bilanciato con barre rotanti, salti e piattaforme mobili." } },
        { "course.1.title", new[] { "CORRIDA NAS NUVENS", "SKY SPRINT", "CARRERA EN LAS NUBES", "COURSE DANS LES NUAGES", "WOLKENSPRINT", "CORSA TRA LE NUVOLE" } },
        { "course.1.body", new[] { "Pontes estreitas, caminhos alternados e quedas perigosas.", "Narrow bridges, alternating paths, and dangerous falls.", "Puentes estrechos, caminos alternados y caídas peligrosas.", "Ponts étroits, chemins alternés et chutes dangereuses.", "Schmale Brücken, wechselnde Wege und gefährliche Abstürze.", "Ponti stretti, percorsi alternati e cadute pericolose." } },
        { "course.2.title", new[] { "PORTO GIRATÓRIO", "SPINNER HARBOR", "PUERTO GIRATORIO", "PORT TOURNANT", "SPINNER-HAFEN", "PORTO ROTANTE" } },
        { "course.2.body", new[] { "Grandes docas dominadas por braços giratórios e varredores.", "Wide docks ruled by spinning arms and sweepers.", "Grandes muelles dominados por brazos giratorios y barredoras.", "De grands quais dominés par des bras tournants et des balayeurs.", "Breite Docks voller Drehstangen und Kehrhindernisse.", "Grandi moli dominati da bracci rotanti e spazzatrici." } },
        { "course.3.title", new[] { "PISOS TURBO", "TURBO TILES", "PISOS TURBO", "DALLES TURBO", "TURBO-FELDER", "PIASTRELLE TURBO" } },
        { "course.3.body", new[] { "Trechos rápidos, pisos alternados e obstáculos em sequência.", "Fast sections, alternating tiles, and back-to-back obstacles.", "Tramos rápidos, pisos alternados y obstáculos consecutivos.", "Sections rapides, dalles alternées et obstacles successifs.", "Schnelle Abschnitte, wechselnde Felder und Hindernisse in Serie.", "Tratti veloci, piastrelle alternate e ostacoli in sequenza." } },
        { "course.5.title", new[] { "TRILHA DAS MARÉS", "TIDAL TRAIL", "SENDA DE LAS MAREAS", "SENTIER DES MARÉES", "GEZEITENPFAD", "SENTIERO DELLE MAREE" } },
        { "course.7.title", new[] { "SELVA DOS TRONCOS", "TIMBER JUNGLE", "SELVA DE TRONCOS", "JUNGLE DES TRONCS", "STAMMDSCHUNGEL", "GIUNGLA DEI TRONCHI" } },
        { "course.8.title", new[] { "SOBE E DESCE", "UP & DOWN", "SUBE Y BAJA", "MONTE ET DESCENDS", "AUF UND AB", "SU E GIÙ" } },
        { "course.11.title", new[] { "TRAVESSIA VULCÂNICA", "EMBER RUN", "TRAVESÍA VOLCÁNICA", "TRAVERSÉE VOLCANIQUE", "VULKANPFAD", "TRAVERSATA VULCANICA" } },
        { "course.11.body", new[] { "Atravesse ilhas móveis, gêiseres e bolas de fogo até a chegada!", "Cross moving islands, geysers and fireballs on your way to the finish!", "¡Cruza islas móviles, géiseres y bolas de fuego hasta la meta!", "Franchissez îlots mobiles, geysers et boules de feu jusqu’à l’arrivée !", "Überquere bewegliche Inseln und weiche Geysiren und Feuerbällen aus!", "Supera isole mobili, geyser e palle di fuoco fino al traguardo!" } },
        { "course.10.title", new[] { "CUMES CONGELADOS", "FROST PEAKS", "CUMBRES HELADAS", "SOMMETS GELÉS", "FROSTGIPFEL", "CIME GELATE" } },
        { "course.10.body", new[] { "Deslize pelo gelo, desvie das bolas de neve e atravesse as pontes até a chegada!", "Slide across the ice, dodge snowballs and cross the bridges to the finish!", "¡Deslízate sobre el hielo, esquiva bolas de nieve y cruza los puentes hasta la meta!", "Glissez sur la glace, esquivez les boules de neige et franchissez les ponts jusqu'à l'arrivée !", "Gleite über das Eis, weiche Schneebällen aus und überquere die Brücken bis zum Ziel!", "Scivola sul ghiaccio, evita le palle di neve e attraversa i ponti fino al traguardo!" } },
        { "course.9.title", new[] { "CIRCUITO TURBILHÃO", "WHIRL CIRCUIT", "CIRCUITO REMOLINO", "CIRCUIT TOURBILLON", "WIRBELPARCOURS", "CIRCUITO VORTICE" } },
        { "course.9.body", new[] { "Esteiras traiçoeiras, martelos e ilhas giratórias. Escolha a rota e acerte o salto!", "Tricky conveyors, hammers and spinning islands. Pick your route and time your jumps!", "Cintas tramposas, martillos e islas giratorias. ¡Elige tu ruta y salta a tiempo!", "Tapis piégés, marteaux et îlots tournants. Choisissez votre route et sautez au bon moment !", "Tückische Förderbänder, Hämmer und Drehinseln. Wähle deinen Weg und springe im richtigen Moment!", "Nastri insidiosi, martelli e isole rotanti. Scegli il percorso e salta al momento giusto!" } },
        { "course.8.body", new[] { "Portais, ilhas elevatórias e varredores. Acerte o salto e o momento de passar!", "Gates, rising islands and sweepers. Time your jumps and find your opening!", "Portales, islas elevadoras y barras giratorias. ¡Salta en el momento justo!", "Portiques, îlots élévateurs et barres tournantes. Sautez au bon moment !", "Tore, Hubinseln und Drehstangen. Springe im richtigen Moment!", "Portali, isole mobili e barre rotanti. Salta al momento giusto!" } },
        { "course.7.body", new[] { "Troncos giratórios, lama e armadilhas de cipó. Encontre seu ritmo!", "Rolling logs, mud and vine traps. Find your rhythm!", "Troncos giratorios, barro y trampas de lianas. ¡Encuentra tu ritmo!", "Troncs roulants, boue et pièges de lianes. Trouvez votre rythme !", "Rollende Stämme, Schlamm und Lianenfallen. Finde deinen Rhythmus!", "Tronchi rotanti, fango e trappole di liane. Trova il tuo ritmo!" } },
        { "course.6.title", new[] { "BAÍA DO EQUILÍBRIO", "BALANCE BAY", "BAHÍA DEL EQUILIBRIO", "BAIE DE L'ÉQUILIBRE", "BALANCE-BUCHT", "BAIA DELL'EQUILIBRIO" } },
        { "course.6.body", new[] { "Distribua o peso nas gangorras e salte sobre a água!", "Balance the seesaws and leap across the water!", "¡Equilibra las plataformas y salta sobre el agua!", "Équilibrez les bascules et sautez au-dessus de l'eau !", "Balanciere die Wippen und springe über das Wasser!", "Bilancia le altalene e salta sull'acqua!" } },
        { "course.5.body", new[] { "Descubra as rotas seguras. As peças falsas caem na água!", "Discover the safe routes. False tiles fall into the water!", "Descubre las rutas seguras. ¡Las piezas falsas caen al agua!", "Découvrez les chemins sûrs. Les fausses dalles tombent à l'eau !", "Finde sichere Wege. Falsche Platten fallen ins Wasser!", "Scopri i percorsi sicuri. Le piastre false cadono in acqua!" } },
        { "course.4.title", new[] { "FÁBRICA DE TUBOS", "PIPEWORK FACTORY", "FÁBRICA DE TUBOS", "USINE À TUYAUX", "ROHRFABRIK", "FABBRICA DI TUBI" } },
        { "course.4.body", new[] { "Uma megafase industrial com esteiras, prensas, rolos e ventiladores.", "A huge industrial course with conveyors, presses, rollers, and air vents.", "Una megafase industrial con cintas, prensas, rodillos y ventiladores.", "Un immense parcours industriel avec convoyeurs, presses, rouleaux et ventilateurs.", "Eine riesige Industriepiste mit Förderbändern, Pressen, Walzen und Lüftern.", "Un'enorme pista industriale con nastri, presse, rulli e ventilatori." } },

        { "race.starting", new[] { "PREPARE-SE", "GET READY", "PREPÁRATE", "PRÉPAREZ-VOUS", "MACH DICH BEREIT", "PREPARATI" } },
        { "race.go", new[] { "VAI!", "GO!", "¡YA!", "PARTEZ !", "LOS!", "VIA!" } },
        { "race.position", new[] { "POSIÇÃO  {0}/{1}", "POSITION  {0}/{1}", "POSICIÓN  {0}/{1}", "POSITION  {0}/{1}", "POSITION  {0}/{1}", "POSIZIONE  {0}/{1}" } },
        { "race.result_body", new[] { "POSIÇÃO {0}/{1}  •  {2}s", "POSITION {0}/{1}  •  {2}s", "POSICIÓN {0}/{1}  •  {2}s", "POSITION {0}/{1}  •  {2}s", "POSITION {0}/{1}  •  {2}s", "POSIZIONE {0}/{1}  •  {2}s" } },
        { "race.waiting_title", new[] { "AGUARDANDO OS OUTROS", "WAITING FOR OTHER RACERS", "ESPERANDO A LOS DEMÁS", "EN ATTENTE DES AUTRES", "WARTE AUF DIE ANDEREN", "IN ATTESA DEGLI ALTRI" } },
        { "race.waiting_progress", new[] { "{0}/{1} JÁ CHEGARAM", "{0}/{1} HAVE FINISHED", "YA LLEGARON {0}/{1}", "{0}/{1} SONT ARRIVÉS", "{0}/{1} SIND IM ZIEL", "{0}/{1} SONO ARRIVATI" } },
        { "race.spectating", new[] { "ESPECTANDO  {0}", "SPECTATING  {0}", "OBSERVANDO  {0}", "SPECTATEUR  {0}", "BEOBACHTET  {0}", "OSSERVANDO  {0}" } },
        { "race.spectator_switch_keyboard", new[] { "Q / E OU ← / →  •  TROCAR PARTICIPANTE", "Q / E OR ← / →  •  SWITCH RACER", "Q / E O ← / →  •  CAMBIAR PARTICIPANTE", "Q / E OU ← / →  •  CHANGER DE JOUEUR", "Q / E ODER ← / →  •  FAHRER WECHSELN", "Q / E O ← / →  •  CAMBIA CONCORRENTE" } },
        { "race.spectator_switch_touch", new[] { "TOQUE EM ‹ OU › PARA TROCAR PARTICIPANTE", "TAP ‹ OR › TO SWITCH RACER", "TOCA ‹ O › PARA CAMBIAR PARTICIPANTE", "TOUCHEZ ‹ OU › POUR CHANGER DE JOUEUR", "TIPPE AUF ‹ ODER › ZUM WECHSELN", "TOCCA ‹ O › PER CAMBIARE CONCORRENTE" } },
        { "race.waiting_skip_keyboard", new[] { "APERTE S OU ESPAÇO PARA PULAR A ESPERA", "PRESS S OR SPACE TO SKIP THE WAIT", "PULSA S O ESPACIO PARA OMITIR LA ESPERA", "APPUYEZ SUR S OU ESPACE POUR PASSER L'ATTENTE", "S ODER LEERTASTE DRÜCKEN, UM ZU ÜBERSPRINGEN", "PREMI S O SPAZIO PER SALTARE L'ATTESA" } },
        { "race.waiting_skip_touch", new[] { "TOQUE AQUI PARA PULAR A ESPERA", "TAP HERE TO SKIP THE WAIT", "TOCA AQUÍ PARA OMITIR LA ESPERA", "TOUCHEZ ICI POUR PASSER L'ATTENTE", "HIER TIPPEN, UM ZU ÜBERSPRINGEN", "TOCCA QUI PER SALTARE L'ATTESA" } },
        { "race.bot", new[] { "BOT", "BOT", "BOT", "BOT", "BOT", "BOT" } },
        { "race.bot.rookie", new[] { "NOVATO", "ROOKIE", "NOVATO", "DÉBUTANT", "ANFÄNGER", "PRINCIPIANTE" } },
        { "race.bot.regular", new[] { "INTERMEDIÁRIO", "REGULAR", "INTERMEDIO", "INTERMÉDIAIRE", "MITTEL", "INTERMEDIO" } },
        { "race.bot.expert", new[] { "ESPERTO", "EXPERT", "EXPERTO", "EXPERT", "PROFI", "ESPERTO" } },
        { "music.now_playing", new[] { "TOCANDO AGORA", "NOW PLAYING", "SONANDO AHORA", "À L'ÉCOUTE", "LÄUFT GERADE", "IN RIPRODUZIONE" } },

        { "settings.title", new[] { "CONFIGURAÇÕES", "SETTINGS", "AJUSTES", "PARAMÈTRES", "EINSTELLUNGEN", "IMPOSTAZIONI" } },
        { "settings.volume", new[] { "VOLUME", "VOLUME", "VOLUMEN", "VOLUME", "LAUTSTÄRKE", "VOLUME" } },
        { "settings.music_volume", new[] { "MÚSICA", "MUSIC", "MÚSICA", "MUSIQUE", "MUSIK", "MUSICA" } },
        { "settings.effects_volume", new[] { "EFEITOS DO JOGO", "GAME SOUNDS", "SONIDOS DEL JUEGO", "SONS DU JEU", "SPIELGERÄUSCHE", "SUONI DI GIOCO" } },
        { "settings.quality", new[] { "QUALIDADE", "QUALITY", "CALIDAD", "QUALITÉ", "QUALITÄT", "QUALITÀ" } },
        { "settings.change_quality", new[] { "ALTERAR QUALIDADE", "CHANGE QUALITY", "CAMBIAR CALIDAD", "CHANGER LA QUALITÉ", "QUALITÄT ÄNDERN", "CAMBIA QUALITÀ" } },
        { "settings.fullscreen", new[] { "TELA CHEIA", "FULLSCREEN", "PANTALLA COMPLETA", "PLEIN ÉCRAN", "VOLLBILD", "SCHERMO INTERO" } },
        { "settings.back", new[] { "VOLTAR", "BACK", "VOLVER", "RETOUR", "ZURÜCK", "INDIETRO" } },
        { "quality.0", new[] { "MUITO BAIXA", "VERY LOW", "MUY BAJA", "TRÈS FAIBLE", "SEHR NIEDRIG", "MOLTO BASSA" } },
        { "quality.1", new[] { "BAIXA", "LOW", "BAJA", "FAIBLE", "NIEDRIG", "BASSA" } },
        { "quality.2", new[] { "MÉDIA", "MEDIUM", "MEDIA", "MOYENNE", "MITTEL", "MEDIA" } },
        { "quality.3", new[] { "ALTA", "HIGH", "ALTA", "ÉLEVÉE", "HOCH", "ALTA" } },
        { "quality.4", new[] { "MUITO ALTA", "VERY HIGH", "MUY ALTA", "TRÈS ÉLEVÉE", "SEHR HOCH", "MOLTO ALTA" } },
        { "quality.5", new[] { "ULTRA", "ULTRA", "ULTRA", "ULTRA", "ULTRA", "ULTRA" } },

        { "tutorial.guide", new[] { "GUIA DE TREINAMENTO", "TRAINING GUIDE", "GUÍA DE ENTRENAMIENTO", "GUIDE D'ENTRAÎNEMENT", "TRAININGSANLEITUNG", "GUIDA DI ALLENAMENTO" } },
        { "tutorial.of", new[] { "DE", "OF", "DE", "SUR", "VON", "DI" } },
        { "key.space", new[] { "ESPAÇO", "SPACE", "ESPACIO", "ESPACE", "LEERTASTE", "SPAZIO" } },
        { "mobile.joystick", new[] { "JOYSTICK", "JOYSTICK", "JOYSTICK", "JOYSTICK", "STICK", "JOYSTICK" } },
        { "mobile.jump", new[] { "PULAR", "JUMP", "SALTAR", "SAUTER", "SPRINGEN", "SALTA" } },
        { "mobile.camera", new[] { "CÂMERA", "CAMERA", "CÁMARA", "CAMÉRA", "KAMERA", "CAMERA" } },
        { "tutorial.0.title", new[] { "COMECE A CORRER", "START RUNNING", "EMPIEZA A CORRER", "COMMENCEZ À COURIR", "LAUF LOS", "INIZIA A CORRERE" } },
        { "tutorial.0.body", new[] { "Mantenha W pressionado para avançar.", "Hold W to move forward.", "Mantén W pulsado para avanzar.", "Maintenez W pour avancer.", "Halte W gedrückt, um vorwärtszulaufen.", "Tieni premuto W per avanzare." } },
        { "tutorial.1.title", new[] { "CONTROLE O PERSONAGEM", "CONTROL YOUR CHARACTER", "CONTROLA AL PERSONAJE", "CONTRÔLEZ LE PERSONNAGE", "FIGUR STEUERN", "CONTROLLA IL PERSONAGGIO" } },
        { "tutorial.1.body", new[] { "W e S movem para frente e para trás. A e D movem para os lados.", "W and S move forward and back. A and D move sideways.", "W y S mueven hacia delante y atrás. A y D mueven a los lados.", "W et S avancent et reculent. A et D déplacent sur les côtés.", "W und S bewegen vor und zurück. A und D bewegen seitwärts.", "W e S muovono avanti e indietro. A e D muovono di lato." } },
        { "tutorial.2.title", new[] { "DESVIE DA BARRA", "DODGE THE BAR", "ESQUIVA LA BARRA", "ÉVITEZ LA BARRE", "WEICHE DER STANGE AUS", "SCHIVA LA BARRA" } },
        { "tutorial.2.body", new[] { "A barra empurra por um instante. Use A e D para sair da trajetória.", "The bar knocks you back briefly. Use A and D to leave its path.", "La barra te empuja brevemente. Usa A y D para salir de su trayectoria.", "La barre vous repousse brièvement. Utilisez A et D pour quitter sa trajectoire.", "Die Stange stößt dich kurz zurück. Nutze A und D, um auszuweichen.", "La barra ti respinge per un attimo. Usa A e D per uscire dalla traiettoria." } },
        { "tutorial.3.title", new[] { "HORA DE PULAR", "TIME TO JUMP", "HORA DE SALTAR", "IL FAUT SAUTER", "ZEIT ZUM SPRINGEN", "È ORA DI SALTARE" } },
        { "tutorial.3.body", new[] { "Pressione ESPAÇO para saltar sobre a próxima barra giratória.", "Press SPACE to jump over the next spinning bar.", "Pulsa ESPACIO para saltar sobre la siguiente barra giratoria.", "Appuyez sur ESPACE pour sauter par-dessus la prochaine barre tournante.", "Drücke LEERTASTE, um über die nächste Drehstange zu springen.", "Premi SPAZIO per saltare sopra la prossima barra rotante." } },
        { "tutorial.4.title", new[] { "OBSERVE O RITMO", "WATCH THE RHYTHM", "OBSERVA EL RITMO", "OBSERVEZ LE RYTHME", "ACHTE AUF DEN RHYTHMUS", "OSSERVA IL RITMO" } },
        { "tutorial.4.body", new[] { "Espere a passagem dos obstáculos e atravesse no momento certo.", "Watch the obstacle pattern and cross at the right moment.", "Observa el patrón de los obstáculos y cruza en el momento adecuado.", "Observez le rythme des obstacles et traversez au bon moment.", "Beobachte das Muster der Hindernisse und überquere im richtigen Moment.", "Osserva il ritmo degli ostacoli e attraversa al momento giusto." } },
        { "tutorial.5.title", new[] { "USE O IMPULSO", "USE THE BOOST", "USA EL IMPULSO", "UTILISEZ L'IMPULSION", "NUTZE DEN SCHUB", "USA LA SPINTA" } },
        { "tutorial.5.body", new[] { "Entre no vento dos tubos azuis. Cada tubo leva você com segurança ao próximo.", "Enter the wind above the blue tubes. Each tube carries you safely to the next one.", "Entra en el viento de los tubos azules. Cada tubo te lleva con seguridad al siguiente.", "Entrez dans le souffle des tubes bleus. Chaque tube vous conduit au suivant.", "Geh in den Luftstrom der blauen Röhren. Jede Röhre trägt dich sicher zur nächsten.", "Entra nel flusso dei tubi blu. Ogni tubo ti porta in sicurezza al successivo." } },
        { "tutorial.6.title", new[] { "ENCONTRE A ABERTURA", "FIND THE OPENING", "ENCUENTRA LA ABERTURA", "TROUVEZ L'OUVERTURE", "FINDE DIE LÜCKE", "TROVA L'APERTURA" } },
        { "tutorial.6.body", new[] { "Use A e D para passar pelas barras móveis sem perder velocidade.", "Use A and D to pass the moving bars without losing speed.", "Usa A y D para pasar las barras móviles sin perder velocidad.", "Utilisez A et D pour passer les barres mobiles sans perdre de vitesse.", "Nutze A und D, um ohne Tempoverlust an den beweglichen Stangen vorbeizukommen.", "Usa A e D per superare le barre mobili senza perdere velocità." } },
        { "tutorial.7.title", new[] { "LINHA DE CHEGADA", "FINISH LINE", "LÍNEA DE META", "LIGNE D'ARRIVÉE", "ZIELLINIE", "TRAGUARDO" } },
        { "tutorial.7.body", new[] { "Continue com W e atravesse o portal para concluir o tutorial.", "Keep holding W and cross the gate to finish the tutorial.", "Sigue con W y cruza el portal para completar el tutorial.", "Continuez avec W et franchissez le portail pour terminer le tutoriel.", "Halte W weiter gedrückt und durchquere das Tor, um das Tutorial abzuschließen.", "Continua con W e attraversa il portale per completare il tutorial." } },
        { "tutorial.mobile.0.body", new[] { "Arraste o joystick esquerdo para avançar.", "Drag the left joystick to move forward.", "Arrastra el joystick izquierdo para avanzar.", "Faites glisser le joystick gauche pour avancer.", "Ziehe den linken Stick nach vorn.", "Trascina il joystick sinistro per avanzare." } },
        { "tutorial.mobile.1.body", new[] { "Use o joystick para se mover. Arraste o lado direito da tela para girar a câmera.", "Use the joystick to move. Drag the right side of the screen to rotate the camera.", "Usa el joystick para moverte. Arrastra el lado derecho de la pantalla para girar la cámara.", "Utilisez le joystick pour bouger. Faites glisser le côté droit de l'écran pour tourner la caméra.", "Bewege dich mit dem Stick. Ziehe auf der rechten Bildschirmseite, um die Kamera zu drehen.", "Usa il joystick per muoverti. Trascina il lato destro dello schermo per ruotare la camera." } },
        { "tutorial.mobile.2.body", new[] { "Mova o joystick para sair da trajetória da barra.", "Move the joystick to get out of the bar's path.", "Mueve el joystick para salir de la trayectoria de la barra.", "Déplacez le joystick pour sortir de la trajectoire de la barre.", "Bewege den Stick, um der Stange auszuweichen.", "Muovi il joystick per uscire dalla traiettoria della barra." } },
        { "tutorial.mobile.3.body", new[] { "Toque em PULAR para saltar sobre a próxima barra giratória.", "Tap JUMP to leap over the next spinning bar.", "Toca SALTAR para superar la siguiente barra giratoria.", "Touchez SAUTER pour franchir la prochaine barre tournante.", "Tippe auf SPRINGEN, um über die nächste Drehstange zu springen.", "Tocca SALTA per superare la prossima barra rotante." } },
        { "tutorial.mobile.4.body", new[] { "Observe o ritmo e mova o joystick no momento certo.", "Watch the rhythm and move the joystick at the right moment.", "Observa el ritmo y mueve el joystick en el momento adecuado.", "Observez le rythme et déplacez le joystick au bon moment.", "Achte auf den Rhythmus und bewege den Stick im richtigen Moment.", "Osserva il ritmo e muovi il joystick al momento giusto." } },
        { "tutorial.mobile.5.body", new[] { "Use o joystick para entrar no vento dos tubos azuis; o trajeto seguinte é automático.", "Use the joystick to enter the wind above a blue tube; the next flight is automatic.", "Usa el joystick para entrar en el viento de un tubo azul; el vuelo siguiente es automático.", "Utilisez le joystick pour entrer dans le souffle d'un tube bleu ; le trajet suivant est automatique.", "Steuere in den Luftstrom einer blauen Röhre; der nächste Flug läuft automatisch.", "Usa il joystick per entrare nel flusso di un tubo blu; il volo successivo è automatico." } },
        { "tutorial.mobile.6.body", new[] { "Desvie com o joystick sem perder velocidade.", "Dodge with the joystick without losing speed.", "Esquiva con el joystick sin perder velocidad.", "Esquivez avec le joystick sans perdre de vitesse.", "Weiche mit dem Stick aus, ohne Tempo zu verlieren.", "Schiva con il joystick senza perdere velocità." } },
        { "tutorial.mobile.7.body", new[] { "Continue avançando e atravesse o portal para concluir o tutorial.", "Keep moving forward and cross the gate to finish the tutorial.", "Sigue avanzando y cruza el portal para completar el tutorial.", "Continuez d'avancer et franchissez le portail pour terminer le tutoriel.", "Laufe weiter und durchquere das Tor, um das Tutorial abzuschließen.", "Continua ad avanzare e attraversa il portale per completare il tutorial." } },
        { "completion.training_header", new[] { "TREINAMENTO", "TRAINING", "ENTRENAMIENTO", "ENTRAÎNEMENT", "TRAINING", "ALLENAMENTO" } },
        { "completion.result_header", new[] { "RESULTADO", "RESULT", "RESULTADO", "RÉSULTAT", "ERGEBNIS", "RISULTATO" } },
        { "completion.tutorial_complete", new[] { "TUTORIAL CONCLUÍDO!", "TUTORIAL COMPLETE!", "¡TUTORIAL COMPLETADO!", "TUTORIEL TERMINÉ !", "TUTORIAL ABGESCHLOSSEN!", "TUTORIAL COMPLETATO!" } },
        { "completion.reached", new[] { "VOCÊ CHEGOU!", "YOU MADE IT!", "¡LO LOGRASTE!", "VOUS AVEZ RÉUSSI !", "GESCHAFFT!", "CE L'HAI FATTA!" } },
        { "completion.training_body", new[] { "Treinamento concluído. Continue pelo menu principal.", "Training complete. Continue from the main menu.", "Entrenamiento completado. Continúa desde el menú principal.", "Entraînement terminé. Continuez depuis le menu principal.", "Training abgeschlossen. Fahre im Hauptmenü fort.", "Allenamento completato. Continua dal menu principale." } },
        { "hud.time", new[] { "TEMPO", "TIME", "TIEMPO", "TEMPS", "ZEIT", "TEMPO" } },
        { "hud.seconds", new[] { "segundos", "seconds", "segundos", "secondes", "Sekunden", "secondi" } },
        { "hud.back_to_menu", new[] { "VOLTAR AO MENU", "BACK TO MENU", "VOLVER AL MENÚ", "RETOUR AU MENU", "ZUM MENÜ", "TORNA AL MENU" } },
        { "pause.menu", new[] { "MENU", "MENU", "MENÚ", "MENU", "MENÜ", "MENU" } },
        { "pause.title", new[] { "MENU DA PARTIDA", "MATCH MENU", "MENÚ DE PARTIDA", "MENU DE PARTIE", "SPIELMENÜ", "MENU PARTITA" } },
        { "pause.subtitle", new[] { "PARTIDA PAUSADA", "MATCH PAUSED", "PARTIDA EN PAUSA", "PARTIE EN PAUSE", "SPIEL PAUSIERT", "PARTITA IN PAUSA" } },
        { "pause.continue", new[] { "CONTINUAR JOGANDO", "RESUME GAME", "CONTINUAR JUGANDO", "REPRENDRE LA PARTIE", "WEITERSPIELEN", "CONTINUA A GIOCARE" } },
        { "pause.match_music", new[] { "MÚSICA DA PARTIDA", "MATCH MUSIC", "MÚSICA DE PARTIDA", "MUSIQUE DE PARTIE", "SPIELMUSIK", "MUSICA PARTITA" } },
        { "pause.match_music_hint", new[] { "Sua escolha fica salva neste dispositivo.", "Your choice is saved on this device.", "Tu elección se guarda en este dispositivo.", "Votre choix est enregistré sur cet appareil.", "Deine Auswahl wird auf diesem Gerät gespeichert.", "La scelta viene salvata su questo dispositivo." } },
        { "pause.return_lobby", new[] { "VOLTAR AO LOBBY", "RETURN TO LOBBY", "VOLVER AL LOBBY", "RETOUR AU LOBBY", "ZURÜCK ZUR LOBBY", "TORNA ALLA LOBBY" } },
        { "pause.confirm_title", new[] { "VOLTAR AO LOBBY?", "RETURN TO LOBBY?", "¿VOLVER AL LOBBY?", "RETOURNER AU LOBBY ?", "ZURÜCK ZUR LOBBY?", "TORNARE ALLA LOBBY?" } },
        { "pause.confirm_body", new[] { "Você sairá da partida atual. Deseja continuar?", "You will leave the current match. Do you want to continue?", "Saldrás de la partida actual. ¿Quieres continuar?", "Vous quitterez la partie actuelle. Voulez-vous continuer ?", "Du verlässt das aktuelle Spiel. Möchtest du fortfahren?", "Uscirai dalla partita attuale. Vuoi continuare?" } },
        { "pause.confirm_return", new[] { "SIM, VOLTAR AO LOBBY", "YES, RETURN TO LOBBY", "SÍ, VOLVER AL LOBBY", "OUI, RETOUR AU LOBBY", "JA, ZURÜCK ZUR LOBBY", "SÌ, TORNA ALLA LOBBY" } },
        { "pause.stay", new[] { "FICAR NA PARTIDA", "STAY IN MATCH", "SEGUIR EN LA PARTIDA", "RESTER DANS LA PARTIE", "IM SPIEL BLEIBEN", "RESTA IN PARTITA" } },
        { "completion.proceed", new[] { "PROSSEGUIR", "CONTINUE", "CONTINUAR", "CONTINUER", "WEITER", "CONTINUA" } },
        { "completion.play_again", new[] { "JOGAR DE NOVO", "PLAY AGAIN", "JUGAR DE NUEVO", "REJOUER", "NOCH EINMAL", "GIOCA ANCORA" } },
        { "completion.auto_hint", new[] { "Menu em {0}s  •  ENTER/ESPAÇO para prosseguir", "Menu in {0}s  •  ENTER/SPACE to continue", "Menú en {0}s  •  ENTER/ESPACIO para continuar", "Menu dans {0}s  •  ENTRÉE/ESPACE pour continuer", "Menü: {0}s  •  ENTER/LEERTASTE: weiter", "Menu tra {0}s  •  INVIO/SPAZIO per continuare" } },
        { "completion.restart_hint", new[] { "ENTER/ESPAÇO para jogar novamente", "ENTER/SPACE to play again", "ENTER/ESPACIO para jugar de nuevo", "ENTRÉE/ESPACE pour rejouer", "ENTER/LEERTASTE für ein neues Spiel", "INVIO/SPAZIO per giocare ancora" } }
    };

    /// <summary>
    /// Loads the saved choice and resolves the active language. It is safe to call repeatedly, and
    /// every accessor calls it, so no caller needs to run it explicitly before first use.
    /// </summary>
    public static void Initialize()
    {
        // The flag is set before any work, so the early return also covers a re-entrant call made
        // while this one is still running.
        if (initialized) return;
        initialized = true;

        // Starts from System so a missing or rejected preference falls back to following the
        // device.
        selection = GameLanguage.System;
        // GetInt's -1 default is a second guard, because HasKey has already confirmed the key
        // exists. Values outside 0 to 5 are ignored. For example, a stored 9 leaves selection as
        // System, and that stale key stays in PlayerPrefs until Select overwrites or deletes it.
        if (PlayerPrefs.HasKey(PreferenceKey))
        {
            int saved = PlayerPrefs.GetInt(PreferenceKey, -1);
            if (saved >= 0 && saved < NativeNames.Length) selection = (GameLanguage)saved;
        }
        // The device language is read here, once per load, so a System selection keeps the
        // language resolved at startup until Select or a reset runs again.
        active = selection == GameLanguage.System ? ResolveSystemLanguage() : selection;
        // Logs every incomplete or empty entry up front, so problems appear in the console even
        // for keys that no screen has requested yet.
        ValidateCatalog();
    }

    /// <summary>
    /// Maps Unity's SystemLanguage onto the five supported non-English languages. Any other device
    /// language, including SystemLanguage.Unknown, resolves to English. The result is never System,
    /// so it can always index NativeNames and the table columns.
    /// </summary>
    private static GameLanguage ResolveSystemLanguage()
    {
        // Reads the current device setting on each call. LanguageName and SystemLanguageName can
        // therefore show a newer value than the one active was resolved from.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Portuguese: return GameLanguage.Portuguese;
            case SystemLanguage.Spanish: return GameLanguage.Spanish;
            case SystemLanguage.French: return GameLanguage.French;
            case SystemLanguage.German: return GameLanguage.German;
            case SystemLanguage.Italian: return GameLanguage.Italian;
            // English is the fallback for every unsupported language.
            default: return GameLanguage.English;
        }
    }

    /// <summary>
    /// The player's choice as stored, which can be System. Use Active to know which language T is
    /// actually reading.
    /// </summary>
    public static GameLanguage Selection
    {
        get { Initialize(); return selection; }
    }

    /// <summary>
    /// The concrete language used for lookups. For a System selection, it is the language resolved
    /// when Initialize or Select last ran.
    /// </summary>
    public static GameLanguage Active
    {
        get { Initialize(); return active; }
    }

    /// <summary>
    /// The native name of the language the device would resolve to right now, whatever the current
    /// selection. For example, on a German device it returns "Deutsch" even while Italian is
    /// selected.
    /// </summary>
    public static string SystemLanguageName
    {
        get { Initialize(); return NativeNames[(int)ResolveSystemLanguage()]; }
    }

    /// <summary>
    /// Switches the language immediately and saves the choice. Strings already returned by T keep
    /// their old text, so anything on screen must be fetched again to show the new language.
    /// </summary>
    public static void Select(GameLanguage language)
    {
        Initialize();
        // The value is stored without a range check, so callers should pass a member of Options.
        selection = language;
        // A System choice is resolved against the device language at the moment of the call, so
        // choosing it applies the current device language at once.
        active = language == GameLanguage.System ? ResolveSystemLanguage() : language;
        // Deleting the key, rather than storing System's value, is what makes Initialize treat the
        // next load as "follow the device".
        if (language == GameLanguage.System) PlayerPrefs.DeleteKey(PreferenceKey);
        else PlayerPrefs.SetInt(PreferenceKey, (int)language);
        // Writes PlayerPrefs to storage now, so the choice survives a crash or a forced close, not
        // only a normal quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns the active language's text for a key. It never returns null for a non-null key. A
    /// null key throws from the dictionary lookup.
    /// </summary>
    public static string T(string key)
    {
        Initialize();
        // An absent key, a null array or an array with the wrong number of columns is treated as
        // missing, because none of them can be indexed safely by language.
        if (!Text.TryGetValue(key, out string[] values) || values == null || values.Length != NativeNames.Length)
        {
            // HashSet.Add returns false for a key already present, so each missing key is logged
            // the first time it is requested and never again until the statics are reset.
            if (ReportedMissingKeys.Add(key))
                Debug.LogError("[L10n] Chave ausente ou incompleta: " + key);
            // A visible placeholder keeps the screen usable while showing the missing key. For
            // example, T("menu.missing") returns "[menu.missing]".
            return "[" + key + "]";
        }

        // The clamp keeps the column inside 0 to 5 even if active holds an unexpected value. For
        // example, a value of 8 reads column 5, the Italian column.
        int index = Mathf.Clamp((int)active, 0, NativeNames.Length - 1);
        // An entry can pass the length check but still hold null or "" in one column. That column
        // falls back to English rather than showing blank text.
        if (string.IsNullOrEmpty(values[index]))
        {
            if (ReportedMissingKeys.Add(key + ":" + index))
                Debug.LogError("[L10n] Tradução vazia: " + key + " idioma=" + active);
            // Only the English column is used as the fallback. The log is deduplicated per key and
            // column, so two empty columns in one entry produce two separate errors.
            return values[(int)GameLanguage.English];
        }
        return values[index];
    }

    /// <summary>
    /// Builds the label for a language picker entry. Concrete languages always show their own
    /// native name. System shows the localized "system default" text followed by the name the
    /// device resolves to. For example, with English active on a French device it gives "System
    /// default (Français)".
    /// </summary>
    public static string LanguageName(GameLanguage language)
    {
        Initialize();
        // The parenthesised part comes from ResolveSystemLanguage at call time, not from active,
        // so it follows a change to the device language even before the next Initialize.
        if (language == GameLanguage.System)
            return T("language.system") + " (" + NativeNames[(int)ResolveSystemLanguage()] + ")";
        // The clamp keeps any enum value inside NativeNames. A value beyond the concrete languages
        // maps to the last name, "Italiano".
        return NativeNames[Mathf.Clamp((int)language, 0, NativeNames.Length - 1)];
    }

    /// <summary>
    /// Maps a position in a list of count quality levels onto the six fixed labels quality.0 to
    /// quality.5 by scaling it across the 0 to 5 range. For example, with count 6, index i gives
    /// label i. With count 4, indices 0, 1, 2 and 3 give 0, 2, 3 and 5, because 5/3 rounds to 2 and
    /// 10/3 rounds to 3.
    /// </summary>
    public static string QualityName(int index, int count)
    {
        // A count of 0 or 1 would divide by zero or less, so it maps straight to label 3 ("HIGH").
        // Mathf.RoundToInt rounds exact halves to the even integer. With count 3, index 1 gives
        // 2.5, which becomes 2 ("MEDIUM"), not 3.
        int level = count <= 1 ? 3 : Mathf.RoundToInt(index / (float)(count - 1) * 5f);
        // The clamp covers a negative index or one at or beyond count, which would otherwise build
        // a key outside quality.0 to quality.5 and get the bracketed placeholder from T.
        return T("quality." + Mathf.Clamp(level, 0, 5));
    }

    /// <summary>
    /// Scans the whole table once from Initialize and logs every structural problem it finds. It
    /// changes no data and does not fill ReportedMissingKeys, so T still logs the same problems
    /// again, once each, when those keys are requested.
    /// </summary>
    private static void ValidateCatalog()
    {
        foreach (var entry in Text)
        {
            // A wrong column count makes per-column checks meaningless, so the entry is reported
            // as a whole and its columns are skipped.
            if (entry.Value == null || entry.Value.Length != NativeNames.Length)
            {
                Debug.LogError("[L10n] Catálogo incompleto: " + entry.Key);
                // Moves on without stopping, so one bad entry does not hide problems in the
                // others.
                continue;
            }
            // The cast turns a column index back into its language for the log message. This
            // relies on enum values matching NativeNames positions, so column 0 is logged as
            // Portuguese.
            for (int i = 0; i < entry.Value.Length; i++)
                if (string.IsNullOrEmpty(entry.Value[i]))
                    Debug.LogError("[L10n] Tradução vazia: " + entry.Key + " idioma=" + (GameLanguage)i);
        }
    }

    /// <summary>
    /// Unity calls this at SubsystemRegistration, before the first scene loads. When the editor
    /// enters Play Mode without reloading the domain, static fields keep their earlier values, so
    /// clearing the flag makes the next accessor run Initialize again. That rerun rereads
    /// PlayerPrefs and the device language, overwriting selection and active. ReportedMissingKeys
    /// keeps its entries.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics() { initialized = false; }
}
