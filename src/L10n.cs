/*
 * Maps string keys to a Russian and English pair in one flat, case-sensitive dictionary, and
 * resolves them through T, which picks a side by reading Current on every call. Current holds no
 * cached state: it re-reads the stored interface setting each time and falls back to the Windows
 * UI culture, so a changed setting reaches the next T call without any reset. Open windows learn
 * of a change only through LanguageChanged, so the expected order is to store the new setting
 * first and then call NotifyLanguageChanged, letting handlers rebuild their text with T.
 * WarmDurTitle follows the same Current switch to format a short duration with a localized unit.
 */
using System.Globalization;

namespace Tyrypyry;

/// <summary>
/// Интерфейс на русском/английском. Язык — общий для подсистем:
/// переключатель «Интерфейс» на странице «Общие», если он задан, иначе язык Windows.
/// </summary>
public static class L10n
{
    /// <summary>
    /// Only two interface languages exist, so every setting value and every system culture is
    /// reduced to one of these two. Ru is the first member and so equals default(Lang).
    /// </summary>
    public enum Lang { Ru, En }

    // Живые окна подписываются и перестраивают тексты по событию: смена языка
    // перевешивает вкладки и страницы сразу, без перезапуска.
    public static event Action? LanguageChanged;
    /// <summary>
    /// Handlers run one after another on the calling thread, in subscription order, so the setting
    /// must already hold the new value when this is called or the rebuilt text comes out in the old
    /// language. With no subscribers the null-conditional call does nothing. Because it is a
    /// multicast delegate, an exception thrown by one handler stops the handlers after it. The
    /// static event keeps a reference to each subscriber until that subscriber removes its handler.
    /// </summary>
    public static void NotifyLanguageChanged() => LanguageChanged?.Invoke();

    /// <summary>
    /// Recomputed on every read, so a new setting shows up on the very next lookup. An explicit
    /// "ru" or "en" wins over Windows. Any other value, such as empty, null or a code like "es",
    /// falls through to the discard arm and follows the system UI culture. There only a two-letter
    /// name equal to "ru", compared case-insensitively, gives Ru; every other system language gives
    /// En. For example, with no explicit setting on a German Windows the interface is English, and
    /// on a Russian Windows it is Russian.
    /// </summary>
    public static Lang Current => Core.AppSettings.Shared.Language switch
    {
        "ru" => Lang.Ru,
        "en" => Lang.En,
        _ => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                 .Equals("ru", StringComparison.OrdinalIgnoreCase) ? Lang.Ru : Lang.En,
    };

    /// <summary>
    /// The dictionary is searched first, and Current is read only when the key is found. A key that
    /// is absent, including one that differs only in case because the comparer is ordinal, comes
    /// back unchanged as the visible text instead of throwing. So T("menu.quit") gives "Выйти" or
    /// "Quit", while T("Menu.Quit") shows "Menu.Quit" on screen. T does no formatting: placeholders
    /// such as {0} in "list.count" stay in the returned text for the caller to fill.
    /// </summary>
    public static string T(string key) =>
        Strings.TryGetValue(key, out var p) ? (Current == Lang.Ru ? p.Ru : p.En) : key;

    /// <summary>Человекочитаемое имя языка для выпадающего списка: всегда на родном языке,
    /// отвечает коду интерфейса, а не Windows — иначе переключатель по смыслу врёт.</summary>
    public static string LangTitle(string code) => code switch
    {
        "ru" => "Русский",
        "en" => "English",
        "es" => "Español",
        "pt" => "Português",
        _ => code.ToUpperInvariant(),
    };

    /// <summary>
    /// Formats a length in seconds with a unit in the current interface language. Values under a
    /// minute stay in seconds, and anything longer is shown in whole minutes only.
    /// </summary>
    public static string WarmDurTitle(int seconds)
    {
        // Current is read once here, so both the seconds branch and the minutes branch use the
        // same language even if the setting changes in between, and the setting is looked up only
        // once per call.
        var ru = Current == Lang.Ru;
        // Any value below 60 takes this branch, including zero and negatives: 0 gives "0 с" or
        // "0s", and -5 gives "-5s" in English. Russian puts a space before the unit, while English
        // attaches the "s" directly.
        if (seconds < 60) return ru ? $"{seconds} с" : $"{seconds}s";
        // Integer division rounds toward zero, so the leftover seconds are dropped: 90 becomes "1
        // min" and 179 becomes "2 min". A value of exactly 60 is already past the seconds branch
        // and gives "1 мин" or "1 min".
        var m = seconds / 60;
        return ru ? $"{m} мин" : $"{m} min";
    }

    /// <summary>
    /// The positional order is Russian first, then English, so every entry below must pass its
    /// arguments in that order or the languages swap without any error. Where a string is the same
    /// in both languages, such as "key.enter", the value is simply repeated. As a value type, each
    /// pair is stored inline in the dictionary.
    /// </summary>
    private readonly record struct Pair(string Ru, string En);

    /// <summary>
    /// The ordinal comparer makes keys case-sensitive and independent of culture, so a lookup must
    /// match the spelling used here exactly. Each entry is assigned through the indexer rather than
    /// added, so a key written twice keeps its later value without an exception. Key prefixes only
    /// group entries by page and mean nothing to the lookup: "switch.translate" sits with the
    /// translate texts and "priv.lang" with the General ones. Some values contain {0} or {1}
    /// placeholders for callers to fill, and some contain "\n" to break lines.
    /// </summary>
    private static readonly Dictionary<string, Pair> Strings = new(StringComparer.Ordinal)
    {
        // --- навигация / секции ---
        ["tagline"] = new("wrong layout? tyrypyry.", "wrong layout? tyrypyry."),
        ["sec.switching"] = new("Переключение", "Switching"),
        ["sec.exceptions"] = new("Исключения", "Exceptions"),
        ["sec.snippets"] = new("Автозамена", "Snippets"),
        ["sec.translate"] = new("Перевод", "Translate"),
        ["sec.voice"] = new("Голосовой набор", "Voice input"),
        ["sec.privacy"] = new("Приватность", "Privacy"),
        ["sec.general"] = new("Общие", "General"),
        ["sec.about"] = new("О программе", "About"),

        // --- страница «Переключение» ---
        ["switch.title"] = new("Переключение раскладки", "Layout switching"),
        ["switch.sub"] = new("Бупни клавишу — кракозябры исчезнут.", "Boop a key — the gibberish vanishes."),
        ["switch.auto"] = new("Авто-переключение", "Auto-switch"),
        ["switch.autoSub"] = new("Двусторонне, RU ↔ EN", "Two-way, RU ↔ EN"),
        ["switch.live"] = new("Чинить на лету", "Fix on the fly"),
        ["switch.liveSub"] = new("Переключать прямо в процессе, как только сочетание невозможно в этом языке (агрессивно)", "Switch mid-word as soon as the combo is impossible in this language (aggressive)"),
        ["switch.caps"] = new("Две заглавные подряд", "Two capitals in a row"),
        ["switch.capsSub"] = new("«ПРивет» → «Привет»: опускать вторую заглавную, если Shift отпущен с опозданием. Аббревиатуры («ГОСТы», «USBs») не трогаются", "“THis” → “This”: lower the second capital when Shift was released late. Abbreviations (“ГОСТы”, “USBs”) are left alone"),
        ["switch.dev"] = new("Режим для разработчиков", "Mode for developers"),
        ["switch.devSub"] = new("Бережёт код: одиночные буквы и короткие сочетания (переменные, команды) не трогаем нигде. В IDE и терминалах авто выключено целиком.", "Protects code: single letters and short combos (variables, commands) are left alone everywhere. In IDEs and terminals auto-switch is fully off."),
        ["switch.manual"] = new("Ручное переключение", "Manual switch"),
        ["switch.hkPrefix"] = new("Хоткей:  ", "Hotkey:  "),
        ["switch.hkRecord"] = new("Нажми комбинацию…  (Esc — отмена)", "Press a combo…  (Esc to cancel)"),
        ["hk.custom"] = new("Свой…", "Custom…"),
        ["hk.press"] = new("Нажми комбинацию…  (Esc)", "Press a combo…  (Esc)"),
        ["switch.trig"] = new("Срабатывание", "Triggers"),
        ["switch.trigAfter"] = new("После слова", "After a word"),
        ["key.space"] = new("Пробел", "Space"),
        ["key.enter"] = new("Enter", "Enter"),
        ["key.tab"] = new("Tab", "Tab"),
        ["switch.arrows"] = new("Стрелка отменяет переключение", "Arrow cancels the switch"),
        ["switch.soundOn"] = new("Звук при переключении", "Sound on switch"),
        ["switch.sound"] = new("Звук", "Sound"),
        ["switch.soundVol"] = new("Громкость", "Volume"),
        ["switch.login"] = new("Запускать при входе в систему", "Launch at login"),
        ["sound.none"] = new("Без звука", "No sound"),
        ["sound.preview"] = new("Прослушать", "Preview"),
        ["sound.tyrypyry"] = new("Тыры-пыры", "Tyrypyry"),
        ["sound.tyrypyryTr"] = new("Тыры-пыры tr", "Тыры-пыры tr"),
        // Эксперименты — новые фичи под флажком.
        ["exp.groupConvert"] = new("Переключать несколько слов", "Convert multiple words"),
        ["exp.groupConvertSub"] = new("Хоткеем чинит сразу всю набранную фразу, а не одно слово.", "One hotkey fixes the whole typed phrase, not just one word."),
        ["exp.groupConvertAutoOff"] = new("Доступно при выключенном авто-переключении — иначе оно само чинит на лету.", "Available when auto-switch is off — otherwise it fixes things on the fly."),
        ["exp.title"] = new("Эксперименты", "Experimental"),

        // --- страница «Перевод» ---
        ["tr.title"] = new("Перевод выделенного", "Translate selection"),
        ["tr.sub"] = new("Выдели текст, нажми хоткей — переведётся между русским и английским. Прямо на твоём компьютере.", "Select text, press the hotkey — it translates between Russian and English. Right on your computer."),
        ["tr.enabled"] = new("Включить перевод по хоткею", "Enable translate hotkey"),
        ["tr.enabledSub"] = new("Направление определяется само по тексту (RU→EN или EN→RU).", "Direction is auto-detected from the text (RU→EN or EN→RU)."),
        ["tr.hotkey"] = new("Горячая клавиша", "Hotkey"),
        ["tr.how"] = new("Перевод работает офлайн, на локальных моделях. Скачай их один раз кнопкой выше — дальше ни один символ не уходит в сеть. Звук перевода подтверждает, что всё сработало.", "Translation works offline, on local models. Download them once with the button above — after that not a single character leaves your machine. The translation sound confirms it fired."),
        ["tr.packTitle"] = new("Модели перевода", "Translation models"),
        ["tr.packName"] = new("Русский ↔ английский", "Russian ↔ English"),
        ["tr.checking"] = new("Проверяю…", "Checking…"),
        ["tr.installed"] = new("Установлены ✓", "Installed ✓"),
        ["tr.notInstalled"] = new("Не установлены — нужны для перевода", "Not installed — required for translation"),
        ["tr.download"] = new("Скачать", "Download"),
        ["tr.downloading"] = new("Скачиваю…", "Downloading…"),
        ["tr.delete"] = new("Удалить", "Delete"),
        ["tr.sound"] = new("Звук перевода", "Translation sound"),
        ["tr.soundVol"] = new("Громкость звука", "Sound volume"),
        ["switch.translate"] = new("Перевод выделенного · Ctrl+Alt+T", "Translate selection · Ctrl+Alt+T"),
        ["switch.translateSub"] = new("Выдели текст, нажми Ctrl+Alt+T — переведётся RU↔EN. Локально, на твоём компьютере.", "Select text, press Ctrl+Alt+T — it translates RU↔EN. Local, on your computer."),

        // --- страница «Исключения» ---
        ["exc.appsTitle"] = new("Программы-исключения", "App exceptions"),
        ["exc.appsSub"] = new("Где не переключать раскладку автоматически. «Мягкий» — только очевидные слова, одиночные/повторяющиеся буквы не трогаем (хоткеи целы).", "Where not to auto-switch the layout. “Soft” — only obvious words; single/repeated letters are left alone (hotkeys stay intact)."),
        ["exc.appsEmpty"] = new("Пока пусто. Добавь программу ниже.", "Empty so far. Add an app below."),
        ["exc.appsHint"] = new("Перетаскивать не нужно — выбери .exe или программу из запущенных.", "No dragging needed — pick an .exe or an app from the running ones."),
        ["exc.off"] = new("Выкл", "Off"),
        ["exc.soft"] = new("Мягкий", "Soft"),
        ["exc.addApp"] = new("Добавить программу…", "Add app…"),
        ["exc.fromRunning"] = new("Из запущенных…", "From running…"),
        ["exc.title"] = new("Исключения", "Exceptions"),
        ["exc.sub"] = new("Слова, которые трогать не надо. Впиши и нажми Enter или «Добавить». «вк», «тг» добавлены как образец — это бренды, их раскладка случайно совпадает с английским словом.", "Words to leave alone. Type one and press Enter or “Add”. «вк», «тг» are added as examples — brands whose layout-swap happens to be an English word."),
        ["exc.hint"] = new("Список открывается отдельным окном — там поиск, добавление и удаление. Слова лежат в текстовом файле ignored-words.txt (по слову на строку): правь хоть Блокнотом, изменения подхватятся сами. Добавленное действует сразу — и по пробелу, и в режиме «на лету», без перезапуска; регистр не важен. Бренды вроде «вк»/«тг» защищены в любом случае.", "The list opens in its own window — with search, add and remove. Words live in a plain text file ignored-words.txt (one per line): edit it in Notepad if you like, changes are picked up automatically. Added words take effect at once — on space and on the fly alike, no restart; case doesn’t matter. Brands like «вк»/«тг» stay protected regardless."),
        ["exc.empty"] = new("Пока пусто.", "Empty so far."),
        ["exc.addPlaceholder"] = new("Слово…", "Word…"),
        ["exc.addWord"] = new("Добавить", "Add"),
        ["list.open"] = new("Открыть список", "Open list"),
        ["list.openFile"] = new("Открыть файл", "Open file"),
        ["list.count"] = new("Слов: {0}", "Words: {0}"),
        ["list.countFiltered"] = new("Найдено {0} из {1}", "{0} of {1} match"),
        ["list.deleteSelected"] = new("Удалить выбранные", "Delete selected"),
        ["list.hint"] = new("Выдели одно или несколько слов и нажми Delete или «Удалить выбранные». «Открыть файл» — тот же список в Блокноте, по слову на строку; сохранишь — программа перечитает сама.", "Select one or more words and press Delete or “Delete selected”. “Open file” shows the same list in Notepad, one word per line; save it and the program re-reads it on its own."),
        // Список выученных слов
        ["learn.listTitle"] = new("Выученные слова", "Learned words"),
        // Windows speech — страница «Голосовой набор»
        ["winvoice.title"] = new("Голосовой набор Windows (Win+H)", "Windows voice typing (Win+H)"),
        ["winvoice.disable"] = new("Отключить голосовой набор Windows", "Disable Windows voice typing"),
        ["winvoice.disableSub"] = new("Win+H перестаёт открывать системное окно диктовки, «распознавание речи в сети» выключается. Обратимо — тем же выключателем.", "Win+H stops opening the system dictation window, “online speech recognition” is turned off. Reversible — same switch."),
        ["winvoice.removeRow"] = new("Речевые компоненты Windows", "Windows speech components"),
        ["winvoice.removedAlready"] = new("Речевые компоненты сняты ({0} шт.)", "Speech components removed ({0})"),
        ["winvoice.remove"] = new("Удалить…", "Remove…"),
        ["winvoice.removeConfirm"] = new("Удалить речевые компоненты Windows?", "Remove Windows speech components?"),
        ["winvoice.removeConfirmSub"] = new("Будут сняты речевые языковые пакеты Windows (Language.Speech) — офлайн-движки, на которых работают «Голосовое управление» и старое «Распознавание речи Windows». Нужны права администратора, потребуется перезагрузка.\n\nСамо окно Win+H из системы вырезать нельзя: оно часть панели эмодзи и сенсорной клавиатуры, — но оно будет отключено.\n\nВернуть: Параметры → Время и язык → Язык → добавить «Распознавание речи».",
            "Windows speech language packs (Language.Speech) will be removed — the offline engines behind Voice Access and the legacy Windows Speech Recognition. Administrator rights required, a reboot will be needed.\n\nThe Win+H window itself cannot be cut out of the system: it is part of the emoji panel and touch keyboard — but it will be disabled.\n\nTo restore: Settings → Time & language → Language → add “Speech recognition”."),
        ["winvoice.removeDone"] = new("Готово. Изменения вступят в силу после перезагрузки.", "Done. Changes take effect after a reboot."),
        ["winvoice.removeFail"] = new("Не удалось: {0}", "Failed: {0}"),
        ["winvoice.hint"] = new("Диктовку в Тыры-пыры это не затрагивает — она работает на своих моделях, офлайн. Полная блокировка Win+H в проводнике вступает в силу после перезахода в Windows; пока программа работает, Win+H глотается сразу.", "Dictation in Tyrypyry is unaffected — it runs on its own models, offline. The Explorer-level Win+H block takes effect after signing in again; while the program is running, Win+H is swallowed immediately."),
        // Правый клик по полю ввода
        ["exc.rightClickTitle"] = new("Исключение правым кликом", "Right-click exception"),
        ["exc.rightClickSub"] = new("Правый клик по слову в любом текстовом поле — пункт «Добавить в исключения» в меню.", "Right-click a word in any text field — an “Add to exceptions” item appears in the menu."),
        ["exc.rightClickAdd"] = new("Добавить «{0}» в исключения «Тыры-пыры»", "Add “{0}” to Tyrypyry exceptions"),
        ["exc.rightClickAdded"] = new("«{0}» добавлено в исключения.", "“{0}” added to exceptions."),
        ["exc.rightClickAbbr"] = new("«{0}» — аббревиатура: беречь её и слова от неё ({1}…)", "“{0}” is an abbreviation: protect it and words built on it ({1}…)"),
        ["exc.rightClickAbbrAdded"] = new("«{0}» добавлено в аббревиатуры.", "“{0}” added to abbreviations."),
        // Технические аббревиатуры
        ["abbr.title"] = new("Технические аббревиатуры", "Technical abbreviations"),
        ["abbr.sub"] = new("БД, ПК, ТЗ, СУБД и подобные: набранные как надо — не трогаются, набранные не в той раскладке («<L», «GR») — превращаются в аббревиатуру («БД», «ПК»).", "БД, ПК, ТЗ, СУБД and the like: typed correctly — left alone; typed in the wrong layout (“<L”, “GR”) — turned into the abbreviation (“БД”, “ПК”)."),
        ["abbr.switch"] = new("Беречь аббревиатуры", "Protect abbreviations"),
        ["abbr.switchSub"] = new("Плюс общее правило: короткое слово ЗАГЛАВНЫМИ (2–5 букв) кириллицей не переключается, даже если его нет в списке, — кроме случая, когда это явно английское слово при залипшем Caps Lock («РУДДЩ» → «HELLO»).", "Plus a general rule: a short ALL-CAPS Cyrillic word (2–5 letters) is never switched even if it isn’t in the list — unless it’s plainly an English word typed with Caps Lock stuck (“РУДДЩ” → “HELLO”)."),
        ["abbr.hint"] = new("Список открывается отдельным окном, файл abbreviation-words.txt (по аббревиатуре на строку, регистр не важен: «ССД» в списке бережёт и «ссд»). Вместе с аббревиатурой защищены слова от неё — «ссдшники», «ссдшный», «бдшка» — и на лету, и по пробелу. Стартовый набор — около шестидесяти ходовых (БД, ОЗУ, ГОСТ, ИНН…); удаляй и добавляй свои — действует сразу, без перезапуска.", "The list opens in its own window, file abbreviation-words.txt (one per line, case doesn’t matter: “ССД” on the list also protects “ссд”). Words built on an abbreviation — “ссдшники”, “ссдшный”, “бдшка” — are protected along with it, both on the fly and on space. It starts with about sixty common ones (БД, ОЗУ, ГОСТ, ИНН…); remove them and add your own — takes effect at once, no restart."),
        // Всегда переключать — в паре с исключениями.
        ["force.title"] = new("Всегда переключать", "Always switch"),
        ["force.sub"] = new("Слова, которые чинить обязательно — даже если словарь и статистика сомневаются. Впиши слово в правильном написании: «служб» — и набранное не в той раскладке «cke;,» всегда станет «служб»; «sql» — и «ыйд» всегда станет «sql».", "Words that must always be fixed — even when the dictionary and statistics hesitate. Type the word as it should read: “служб” — and “cke;,” typed in the wrong layout always becomes “служб”; “sql” — and “ыйд” always becomes “sql”."),
        ["force.hint"] = new("Список — в отдельном окне, файл force-swap-words.txt. Одно слово не может быть и здесь, и в исключениях: добавление сюда убирает его оттуда, и наоборот.", "The list is in its own window, file force-swap-words.txt. A word can’t be both here and in exceptions: adding it here removes it from there, and vice versa."),
        ["exc.builtinTitle"] = new("Уже бережём", "Already protected"),
        ["exc.builtinBody"] = new("Популярные сервисы, чья раскладка случайно совпадает с английским словом, не трогаем по умолчанию — например «вк», «тг». Список вшит и обновляется с приложением.", "Popular services whose layout-swap happens to be an English word are left alone by default — e.g. «вк», «тг». The list is built in and ships with updates."),
        // Учиться на отмене
        ["learn.title"] = new("Учиться на отмене", "Learn from undo"),
        ["learn.sub"] = new("Если сразу откатить переключение и вернуть слово как было — несколько раз подряд — запомню и больше его не трону.", "Undo a switch right away and restore the word as you typed it a few times — I'll remember and stop touching it."),
        ["learn.hint"] = new("Выученные слова — в отдельном окне, файл learned-words.txt. «Очистить» убирает все.", "Learned words are in their own window, file learned-words.txt. “Clear” removes all."),
        ["learn.empty"] = new("Пока ничего не выучено.", "Nothing learned yet."),
        ["learn.pending"] = new("Слова на пути в этот список — запомню, когда откатов станет три:", "Words on their way to this list — remembered once undos reach three:"),
        ["learn.pendingItem"] = new("«{0}» — откатов {1} из {2}", "“{0}” — {1} of {2} undos"),
        ["learn.clear"] = new("Очистить", "Clear"),
        ["learn.toast"] = new("Запомнил: больше не трогаю «{0}»", "Got it — leaving «{0}» alone from now on"),

        // --- страница «Автозамена» ---
        ["snip.title"] = new("Автозамена", "Snippets"),
        ["snip.sub"] = new("Набрал сокращение, нажал пробел — развернулось.", "Type a shortcut, hit space — it expands."),
        ["snip.hint"] = new("Раскладка и регистр не учитываются: !test = !TEST = !еуые. Разворачивается по пробелу или Enter.", "Layout and case are ignored: !test = !TEST = !еуые. Expands on space or Enter."),
        ["snip.colTrigger"] = new("Что заменять", "Replace"),
        ["snip.colExpansion"] = new("На что", "With"),
        ["snip.phTrigger"] = new("напр. сув", "e.g. br"),
        ["snip.phExpansion"] = new("напр. С уважением, Иван", "e.g. Best regards, Ivan"),
        ["snip.add"] = new("Добавить", "Add"),
        ["snip.del"] = new("Удалить", "Delete"),

        // --- страница «Приватность» ---
        ["priv.title"] = new("Не звонит домой", "Doesn't phone home"),
        ["priv.body"] = new("Тыры-пыры не следит за тобой. Ни телеметрии, ни аналитики, ни кейлоггинга — всё, что ты печатаешь и говоришь, остаётся на твоём компьютере.", "Тыры-пыры doesn't track you. No telemetry, no analytics, no keylogging — whatever you type and say stays on your computer."),
        ["priv.body2"] = new("В сеть Тыры-пыры выходит ровно в одном случае: ты сам нажимаешь «Скачать» на модели распознавания речи или перевода. Никаких фоновых запросов, проверок и отчётов — их просто нет в коде.", "Тыры-пыры goes online for exactly one reason: you press “Download” on a speech or translation model. No background requests, checks or reports — they simply aren't in the code."),
        ["priv.foot"] = new("Спокойно. Всё остаётся на твоём компьютере.", "Calm. It all stays on your computer."),

        // --- страница «Общие» ---
        ["priv.lang"] = new("Язык интерфейса:", "Interface language:"),
        ["theme.title"] = new("Оформление:", "Appearance:"),
        ["theme.auto"] = new("Как в Windows", "Match Windows"),
        ["theme.light"] = new("Светлое", "Light"),
        ["theme.dark"] = new("Тёмное", "Dark"),
        ["theme.night"] = new("Ночная тема", "Night theme"),
        ["theme.day"] = new("Дневная тема", "Day theme"),
        ["theme.follows"] = new("как в Windows", "follows Windows"),
        ["theme.reset"] = new("вернуть как в Windows", "follow Windows again"),
        ["theme.tip"] = new("День или ночь — переключает оформление окон программы", "Day or night — switches the look of the program's windows"),
        ["lang.auto"] = new("По умолчанию", "Default"),
        ["lang.ru"] = new("Русский", "Russian"),
        ["lang.en"] = new("English", "English"),

        ["gen.title"] = new("Общие", "General"),
        ["gen.sub"] = new("Язык интерфейса, автозапуск и доступ к системе.", "Interface language, launch at login, and system access."),
        ["gen.access"] = new("Доступ", "Access"),
        // Окна администратора и запуск с повышением.
        ["elev.hint"] = new("Это окно запущено от имени администратора. Windows скрывает от обычных программ и нажатия клавиш в нём, и возможность туда печатать — поэтому здесь не работают ни переключение раскладки, ни диктовка. Лечится одним перезапуском Тыры-пыры с такими же правами.", "That window runs as administrator. Windows hides both its keystrokes and the ability to type into it from ordinary programs — so neither layout switching nor dictation works there. One restart of Тыры-пыры with the same rights fixes it."),
        ["elev.pending"] = new("Режим администратора включён, но Тыры-пыры сейчас работает с обычными правами — в окнах администратора он по-прежнему бессилен. Перезапустить с повышением?", "Administrator mode is on, but Тыры-пыры is currently running with ordinary rights — it is still powerless in administrator windows. Restart elevated?"),
        ["gen.adminRestartAsk"] = new("Тыры-пыры перезапустится и запросит подтверждение Windows. После этого он сможет исправлять раскладку и диктовать в окнах, запущенных от администратора.", "Тыры-пыры will restart and ask for Windows confirmation. After that it can fix the layout and dictate in windows launched as administrator."),
        ["gen.admin"] = new("Работать с правами администратора", "Run with administrator rights"),
        ["gen.adminSub"] = new("Нужно, чтобы Тыры-пыры чинил раскладку в программах, запущенных «от имени администратора» (диспетчер задач, некоторые IDE). Windows потребует подтверждения при запуске.", "Needed so Тыры-пыры can fix the layout inside apps launched “as administrator” (Task Manager, some IDEs). Windows will ask for confirmation on launch."),
        ["gen.adminNow"] = new("Сейчас Тыры-пыры работает с правами администратора ✓ — окна администратора ему доступны", "Тыры-пыры is currently running as administrator ✓ — administrator windows are accessible"),
        ["gen.adminNot"] = new("Сейчас Тыры-пыры работает с обычными правами. Учётная запись администратора этого не заменяет: нужен именно запуск с повышением, иначе окна администратора остаются недоступны.", "Тыры-пыры is currently running with ordinary rights. An administrator account is not the same thing: the program itself must be launched elevated, otherwise administrator windows stay out of reach."),
        ["gen.adminRestart"] = new("Перезапустить с правами администратора", "Restart with administrator rights"),
        ["gen.adminRestartShort"] = new("Перезапустить", "Restart"),
        ["gen.mic"] = new("Доступ к микрофону…", "Microphone access…"),
        ["gen.micOk"] = new("Микрофон: доступ есть ✓", "Microphone: granted ✓"),
        ["gen.micHint"] = new("Нужен для голосового набора. Если Windows блокирует микрофон — открой «Параметры → Конфиденциальность → Микрофон» этой кнопкой.", "Needed for voice typing. If Windows blocks the microphone — open “Settings → Privacy → Microphone” with this button."),
        ["gen.accessHint"] = new("Тыры-пыры видит нажатия через системный хук клавиатуры — отдельных разрешений Windows для этого не требует.", "Тыры-пыры sees keystrokes via the system keyboard hook — Windows needs no separate permission for that."),

        // --- страница «О программе» ---
        ["gen.log"] = new("Показать лог", "Show log"),
        ["about.title"] = new("О программе", "About"),
        ["about.tagline"] = new("Тыры-пыры — бесплатно и с открытым кодом. Сделано, чтобы раскладка больше не отвлекала.", "Тыры-пыры — free & open source. Made so the layout never trips you up again."),
        ["about.version"] = new("Версия", "Version"),
        ["about.author"] = new("Автор", "Author"),
        ["about.license"] = new("Лицензия", "License"),
        ["about.disclaimer"] = new("Программа распространяется бесплатно, «как есть». Автор не несёт ответственности за любые последствия её использования.", "The program is distributed free of charge, “as is”. The author accepts no liability for any consequences of its use."),
        ["about.rescued"] = new("Расколдовано кракозябр", "Gibberish un-garbled"),
        ["about.licenseVal"] = new("Бесплатно · open source", "Free · open source"),
        ["about.fbTitle"] = new("Есть что сказать?", "Got something to say?"),
        ["about.fbBody"] = new("Поймал баг, бесит мелочь или придумал фичу — напиши. Контакты и новости программы — на сайте автора.", "Caught a bug, annoyed by some detail, or dreamed up a feature — write. Contacts and news live on the author's site."),
        ["about.fbBtn"] = new("Сайт автора — author-site.example", "Author's site — author-site.example"),
        ["about.whatsNew"] = new("Что нового", "What’s new"),
        ["about.welcome"] = new("Знакомство", "Welcome tour"),
        ["about.site"] = new("Сайт тыры-пыры.example", "тыры-пыры.example"),
        ["about.source"] = new("Исходный код", "Source code"),
        ["about.foot"] = new("Из семьи boop.", "From the boop family."),
        ["about.credits"] = new("Распознавание речи: GigaAM v4 и Multilingual v2 (СберДевайсы, MIT; сборка ONNX — onnx-porter) на собственном движке поверх ONNX Runtime · GigaAM v3, Parakeet (NVIDIA, CC-BY-4.0), Whisper (OpenAI, MIT) через sherpa-onnx. Перевод: OPUS-MT (Helsinki-NLP, MIT). Языковые данные: keyswitcher (MIT).", "Speech recognition: GigaAM v4 and Multilingual v2 (SberDevices, MIT; ONNX build by onnx-porter) on our own engine over ONNX Runtime · GigaAM v3, Parakeet (NVIDIA, CC-BY-4.0), Whisper (OpenAI, MIT) via sherpa-onnx. Translation: OPUS-MT (Helsinki-NLP, MIT). Language data: keyswitcher (MIT)."),
        ["about.whatTitle"] = new("Что это", "What it is"),
        ["about.what"] = new("Тыры-пыры сам исправляет неверную раскладку: напечатал «ghbdtn» — молча стало «привет». Двусторонне, RU↔EN, по словарю и контексту. Не угадал — поправь сам хоткеем Alt+Shift.", "Тыры-пыры fixes the wrong layout for you: type “ghbdtn” and it quietly becomes “привет”. Both ways, RU↔EN, by dictionary and context. Missed one? Fix it yourself with Alt+Shift."),
        ["about.canTitle"] = new("Что умеет", "What it can do"),
        ["about.can"] = new("• Авто-переключение раскладки на пробеле/Enter/Tab.\n• Ручной хоткей Alt+Shift — переключить последнее слово (или просто язык, если ничего не набрано).\n• Голосовой набор: проговорил по хоткею — текст на месте (локально, без интернета).\n• Автозамена: сокращение → фраза (раскладка и регистр не важны).\n• Перевод выделенного по Ctrl+Alt+T — тоже локально.\n• Исключения: программы, где переключать не нужно.",
            "• Auto-switch layout on space/Enter/Tab.\n• Manual Alt+Shift — switch the last word (or just the language if nothing’s typed).\n• Voice typing: press the hotkey and speak — text appears (local, no internet).\n• Snippets: shortcut → phrase (layout and case don’t matter).\n• Translate the selection with Ctrl+Alt+T — local too.\n• Exceptions: apps where switching isn’t wanted."),
        ["about.nuanceTitle"] = new("Нюансы", "Good to know"),
        ["about.nuance"] = new("Работает в фоне (значок у часов). При исправлении слов не трогает буфер обмена — печатает символы напрямую. Из твоего ввода и голоса наружу не уходит ничего. Чтобы чинить раскладку в программах, запущенных от администратора, Тыры-пыры сам должен работать с такими же правами — тумблер в «Общих».",
            "Runs in the background (tray icon). Doesn’t touch the clipboard when fixing words — it types characters directly. Nothing from your input or voice ever leaves the machine. To fix the layout inside apps launched as administrator, Тыры-пыры needs the same rights — there's a toggle in General."),

        // --- страница «Голосовой набор» ---
        ["voice.title"] = new("Голосовой набор", "Voice input"),
        ["voice.sub"] = new("Нажми хоткей, проговори — текст впечатается. Распознавание локальное, без интернета.", "Press the hotkey, speak — the text is typed in. Recognition is local, offline."),
        ["voice.on"] = new("Голосовой ввод", "Voice input"),
        ["voice.hotkey"] = new("Хоткей диктовки", "Dictation hotkey"),
        ["voice.mode"] = new("Режим", "Mode"),
        ["voice.modeHold"] = new("Удерживать", "Hold"),
        ["voice.modeToggle"] = new("Переключать", "Toggle"),
        ["voice.needModelTitle"] = new("Нужна модель распознавания", "A recognition model is needed"),
        ["voice.needModelBody"] = new("Чтобы я понимал речь, скачай модель — один раз, дальше всё локально, без интернета. Открыть настройки?", "To understand speech I need a model — once, then it’s all local, no internet. Open settings?"),
        ["voice.needModelOpen"] = new("Открыть настройки", "Open settings"),
        ["voice.needModelLater"] = new("Не сейчас", "Not now"),
        ["voice.escCancel"] = new("Escape отменяет диктовку", "Escape cancels dictation"),
        ["voice.warm"] = new("Мгновенный старт (тёплый микрофон)", "Instant start (warm mic)"),
        ["voice.warmSub"] = new("Мгновенный повтор. Индикатор записи горит, пока окно тёплое.", "Instant repeat. The recording indicator stays on while warm."),
        ["voice.warmDur"] = new("Окно прогрева", "Warm window"),
        ["voice.sound"] = new("Звук записи", "Recording sound"),
        ["voice.soundVol"] = new("Громкость звука", "Sound volume"),
        ["voice.retention"] = new("Хранить историю", "Keep history"),
        ["voice.ret3"] = new("3 дня", "3 days"),
        ["voice.ret7"] = new("7 дней", "7 days"),
        ["voice.ret30"] = new("30 дней", "30 days"),
        ["voice.retForever"] = new("Без удаления", "Forever"),
        ["voice.ret60"] = new("1 час", "1 hour"),
        ["voice.ret480"] = new("8 часов", "8 hours"),
        ["voice.log"] = new("Показать лог", "Show log"),
        ["voice.logHint"] = new("Если диктовка вдруг не сработала — открой лог (локальный, без текста распознавания) и пришли его автору: контакты на author-site.example.", "If dictation ever misfires — open the log (local, without recognized text) and send it to the author: contacts at author-site.example."),
        ["voice.lang"] = new("Язык распознавания", "Recognition language"),
        ["voice.langIndependent"] = new("Язык независимо от раскладки", "Language independent of layout"),
        ["voice.langIndependentSub"] = new("Включено — распознаю на языке, выбранном ниже, подключёнными моделями. Выключено — язык беру из раскладки в момент нажатия хоткея: русская → русский, английская → английский, испанская и португальская — тоже; другая → авто.", "On — I recognise in the language chosen below with the installed models. Off — the language comes from the keyboard layout at the moment the hotkey is pressed: Russian → Russian, English → English, Spanish and Portuguese likewise; anything else → auto."),
        ["voice.langAuto"] = new("Авто (по речи)", "Auto (detect)"),
        ["voice.modelsTitle"] = new("Модель распознавания", "Recognition model"),
        ["voice.modelLangs"] = new("Распознаёт:", "Recognises:"),
        ["voice.modelsNote"] = new("Скачай нужные модели и галочками «Распознаёт» закрепи за каждой её языки. Основная — GigaAM v4: русский и английский в одной модели. Испанский и португальский — GigaAM Multilingual v2 или Parakeet. Если язык отмечен у нескольких, работает та, что выше в списке. GigaAM v3 оставлена запасной.", "Download the models you need and use the “Recognises” ticks to assign languages to each. The main one is GigaAM v4: Russian and English in a single model. Spanish and Portuguese — GigaAM Multilingual v2 or Parakeet. When several models have the same language ticked, the one higher on the list does the work. GigaAM v3 is kept as a fallback."),
        ["voice.gaName"] = new("GigaAM v3 (Сбер)", "GigaAM v3 (Sber)"),
        ["voice.gaDesc"] = new("русский, лучшая точность", "Russian, best accuracy"),
        ["voice.gaNote"] = new("GigaAM — открытые модели СберДевайсов. v4 понимает русский и английский вперемешку, сама расставляет знаки препинания и заглавные и заметно точнее v3 на технической лексике. Multilingual v2 — 21 язык, втрое тяжелее. Обе работают на собственном движке «Тыры-пыры», полностью офлайн.", "GigaAM is SberDevices' family of open models. v4 understands Russian and English mixed together, inserts punctuation and capitals on its own, and is noticeably more accurate than v3 on technical vocabulary. Multilingual v2 covers 21 languages and is three times heavier. Both run on Tyrypyry's own engine, fully offline."),
        ["voice.installed"] = new("установлена", "installed"),
        ["voice.download"] = new("Скачать", "Download"),
        ["voice.downloading"] = new("скачиваю…", "downloading…"),
        ["voice.downloadFailed"] = new("Не удалось скачать модель. Проверьте связь и попробуйте ещё раз.", "Couldn’t download the model. Check your connection and try again."),
        ["voice.use"] = new("По умолчанию", "Make default"),
        ["voice.active"] = new("по умолчанию (для «Авто»)", "default (for “Auto”)"),
        ["voice.modelsDir"] = new("Папка моделей", "Models folder"),
        ["voice.openModelsDir"] = new("Открыть папку", "Open folder"),
        ["voice.delete"] = new("Удалить", "Delete"),
        ["voice.delConfirm"] = new("Удалить модель «{0}»?", "Delete the “{0}” model?"),
        ["voice.delConfirmSub"] = new("Файлы модели удалятся с диска. Скачать заново можно в любой момент.", "The model files will be removed from disk. You can download it again anytime."),
        ["voice.history"] = new("Хранить историю", "Keep history"),
        ["voice.historySub"] = new("Зашифровано, остаётся на этом компьютере", "Encrypted, stays on this computer"),
        ["voice.histClear"] = new("Очистить историю", "Clear history"),
        ["voice.showHistory"] = new("Показать историю…", "Show history…"),
        ["voice.foot"] = new("Аудио и распознавание не покидают компьютер. История шифруется и остаётся только у вас.", "Audio and recognition never leave the computer. History is encrypted and stays only on this device."),
        ["voice.hkRalt"] = new("Правый Alt", "Right Alt"),
        ["voice.hkRctrl"] = new("Правый Ctrl", "Right Ctrl"),
        ["voice.hkCtrlGrave"] = new("Ctrl + ё/`", "Ctrl + backtick"),
        ["voice.mic"] = new("Микрофон", "Microphone"),
        ["voice.micSystem"] = new("По умолчанию (система)", "Default (system)"),
        ["voice.micSettings"] = new("Открыть настройки звука…", "Open Sound settings…"),
        ["voice.listening"] = new("Слушаю…", "Listening…"),
        ["voice.recognizing"] = new("Распознаю…", "Recognizing…"),
        ["hist.title"] = new("История голосового набора", "Dictation history"),
        ["hist.copy"] = new("Скопировать", "Copy"),
        ["hist.hint"] = new("Двойной клик по записи — скопировать.", "Double-click an entry to copy."),
        ["hist.search"] = new("Поиск по истории", "Search history"),
        ["hist.empty"] = new("Пока пусто. Зажми хоткей и продиктуй.", "Empty so far. Hold the hotkey and dictate."),
        ["hist.pin"] = new("Поверх всех окон", "Keep on top"),
        ["hist.translucent"] = new("Полупрозрачность окна", "Window translucency"),
        ["hist.rec"] = new("Записать", "Record"),
        ["hist.recStop"] = new("Стоп", "Stop"),
        ["hist.del"] = new("Удалить", "Delete"),
        ["hist.settings"] = new("Настройки голосового набора", "Voice settings"),

        // --- меню трея ---
        ["menu.header"] = new("Тыры-пыры — раскладка под контролем", "Тыры-пыры — layout, handled"),
        ["menu.auto"] = new("Авто-переключение", "Auto-switch"),
        ["menu.settings"] = new("Настройки…", "Settings…"),
        ["menu.quit"] = new("Выйти", "Quit"),
        ["menu.switchWord"] = new("Переключить слово:  {0}", "Switch word:  {0}"),
        ["menu.dictate"] = new("Диктовка (удерживать):  {0}", "Dictation (hold):  {0}"),
        ["menu.mic"] = new("Микрофон", "Microphone"),
        ["menu.micDefault"] = new("По умолчанию (система)", "Default (system)"),
        ["menu.output"] = new("Звук выводить в", "Play sound to"),
        ["menu.micNone"] = new("Микрофоны не найдены", "No microphones found"),
        ["menu.voiceHistory"] = new("История голосового набора…", "Dictation history…"),
        ["menu.quitConfirm"] = new("Выйти из Тыры-пыры?", "Quit Тыры-пыры?"),
        ["menu.quitBody"] = new("Тогда раскладка снова на тебе: авто-переключение и голосовой ввод отключатся, пока не запустишь Тыры-пыры заново.", "Then the layout is on you again — auto-switch and dictation turn off until you launch Тыры-пыры next time."),
        ["menu.stay"] = new("Остаться", "Stay"),

        // --- приветствие ---
        ["wel.hi"] = new("Привет. Я Тыры-пыры.", "Hi. I’m Тыры-пыры."),
        ["wel.tagline"] = new("Печатаешь не в той раскладке — я молча расколдовываю кракозябры. Тихо, без слежки, всё на твоём компьютере.", "Type in the wrong layout — I quietly un-garble the gibberish. Quietly, no spying, all on your computer."),
        ["wel.menubar"] = new("Живу в трее — справа внизу, рядом с часами. Окна не занимаю.", "I live in the tray — bottom right, by the clock. No window in your way."),
        ["wel.permTitle"] = new("Доступы", "Permissions"),
        ["wel.permBody"] = new("Раскладка работает сразу. Для голоса и программ администратора — пара галок.", "Layout switching works right away. Voice and admin apps need a couple of toggles."),
        ["wel.permAdminT"] = new("Права администратора", "Administrator rights"),
        ["wel.permAdminS"] = new("Только чтобы чинить раскладку в программах, запущенных от администратора. Не пользуешься такими — можно пропустить.", "Only to fix the layout inside apps launched as administrator. Don't use those — skip it."),
        ["wel.permMicT"] = new("Микрофон", "Microphone"),
        ["wel.permMicS"] = new("Только для голосового набора. Не диктуешь — можно пропустить.", "Only for voice typing. Skip it if you won’t dictate."),
        ["wel.allow"] = new("Разрешить", "Allow"),
        ["wel.canTitle"] = new("Что я умею", "What I do"),
        ["wel.can1"] = new("Сам чиню раскладку: ghbdtn → привет, пока ты не заметил.", "Fix the layout myself: ghbdtn → привет, before you notice."),
        ["wel.can2"] = new("Голос → текст: нажал хоткей, проговорил — готово. Локально, без интернета.", "Voice → text: press the hotkey, speak — done. Local, no internet."),
        ["wel.can3"] = new("Промахнулся — переключу последнее слово вручную по хоткею.", "Missed one — I’ll switch the last word by hotkey."),
        ["wel.can4"] = new("Автозамена: короткое сокращение разворачивается в целую фразу.", "Snippets: a short trigger unfolds into a whole phrase."),
        ["wel.keysTitle"] = new("Горячие клавиши", "Hotkeys"),
        ["wel.key1short"] = new("Диктовка", "Dictation"),
        ["wel.key2short"] = new("Переключить раскладку", "Switch layout"),
        ["wel.keysNote"] = new("Меняй прямо тут — или потом в настройках.", "Change them right here — or later in settings."),
        ["wel.practiceTitle"] = new("Песочница", "Sandbox"),
        ["wel.practiceHint"] = new("Печатай прямо здесь. Набери ghbdtn и пробел — увидишь фокус вживую.", "Type right here. Enter ghbdtn and a space — watch the trick live."),
        ["wel.voiceTitle"] = new("Голос", "Voice"),
        ["wel.voiceBody"] = new("Чтобы диктовать голосом, нужна модель распознавания. Скачаем один раз — дальше всё локально, без интернета.", "For voice dictation you need a recognition model. Download it once — then it’s all local, no internet."),
        ["wel.voiceDownload"] = new("Скачать модель GigaAM", "Download the GigaAM model"),
        ["wel.voiceReady"] = new("Голос готов ✓", "Voice ready ✓"),
        ["wel.settings"] = new("Настройки", "Settings"),
        ["wel.go"] = new("Поехали", "Let’s go"),
        ["wel.foot"] = new("Из семьи boop. Бупаем клавиши.", "From the boop family. We boop keys."),

        // --- общие ---
        ["common.cancel"] = new("Отмена", "Cancel"),
        ["common.ok"] = new("Хорошо", "OK"),
        ["common.close"] = new("Закрыть", "Close"),
    };
}
