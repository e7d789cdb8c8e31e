namespace Tyrypyry;

/// <summary>Журнал изменений для экрана «Что нового».</summary>
public static class Changelog
{
    /// <summary>Выпуски от новых к старым. У каждого — краткое человеческое описание на обоих языках.</summary>
    public static readonly Release[] Releases =
    [
        new Release("1.0.27",
            Ru:
            [
                "Переключатель «день / ночь» внизу бокового меню настроек: днём — солнце и облака на голубом небе, ночью — луна и звёзды. Тема меняется сразу во всех открытых окнах, плавно. Под переключателем — «вернуть как в Windows», а в «Общих» есть выбор «Оформление: как в Windows / светлое / тёмное». Заголовок окна тоже темнеет вместе с темой.",
                "Новое оформление окон: карточки настроек приподняты мягкой тенью, у кнопок, полей и списков появились объём и светлая кромка, палитра стала теплее и спокойнее. Выбранный раздел в меню больше не горит сплошной коралловой плашкой — теперь это мягкая подсветка с полоской акцента.",
                "Выпадающие списки нарисованы заново: в тёмной теме — спокойный зелёный, в светлой — тёплый бежевый, с тенью, скруглёнными углами и галочкой у выбранного пункта. Галочки, подсказки и полосы прокрутки тоже в общем стиле вместо стандартных серых Windows.",
            ],
            En:
            [
                "A day / night switch at the bottom of the settings sidebar: sun and clouds on a blue sky by day, moon and stars by night. The theme changes at once in every open window, smoothly. Below it — “follow Windows again”, and General has “Appearance: match Windows / light / dark”. The window title bar darkens with the theme too.",
                "New look: settings cards are lifted by a soft shadow, buttons, fields and lists got depth and a light top edge, the palette is warmer and calmer. The selected sidebar section no longer glows as a solid coral block — it is a soft highlight with an accent bar.",
                "Drop-down lists were redrawn: calm green in the dark theme, warm beige in the light one, with a shadow, rounded corners and a check mark on the selected item. Check boxes, tooltips and scroll bars follow the same style instead of the stock grey Windows ones.",
            ]),
        new Release("1.0.26",
            Ru:
            [
                "Две заглавные в начале слова теперь чинятся и в словах, которых нет в словаре: «ЗДарова» → «Здарова», «ПРивед», «КАроче», «СПасибки», «ТЕлеграм». Раньше программа исправляла только словарные слова, а разговорные оставляла как есть. Аббревиатуры со слитным хвостом не трогаются, как и прежде: «ИТшник», «ЗПшка», «ВКонтакте», «ТВканал», «СДовский».",
            ],
            En:
            [
                "Two capitals at the start of a word are now fixed in words missing from the dictionary too: «ЗДарова» → «Здарова», «ПРивед», «КАроче», «СПасибки», «ТЕлеграм». Previously only dictionary words were fixed and colloquial ones were left as typed. Abbreviations with an attached tail stay untouched as before: «ИТшник», «ЗПшка», «ВКонтакте», «ТВканал».",
            ]),
        new Release("1.0.25",
            Ru:
            [
                "Запасные модели диктовки больше не выглядят подключёнными. При установленной GigaAM v4 у старой GigaAM v3 в настройках стояла галочка «Русский», у Parakeet — английский, испанский и португальский, хотя речь шла в v4 и Multilingual v2 (они выше в списке) и запасные даже не загружались в память. Теперь галочки по умолчанию стоят только у той модели, которая язык действительно распознаёт. Если снять язык с основной модели, его сама подхватит запасная. То, что вы отметили вручную, не меняется.",
            ],
            En:
            [
                "Backup dictation models no longer look active. With GigaAM v4 installed, the old GigaAM v3 showed a ticked “Russian” box and Parakeet showed English, Spanish and Portuguese, although speech went to v4 and Multilingual v2 (they rank higher) and the backups were not even loaded. Now the boxes are ticked by default only for the model that actually handles the language. Untick a language on the main model and the backup picks it up by itself. Your own choices stay as they are.",
            ]),
        new Release("1.0.24",
            Ru:
            [
                "Больше не пропадает пробел между словами при авто-переключении раскладки. Главная причина нашлась в самом переключении: вместе с обычной просьбой к окну программа делала ещё «запасной» вызов Windows, и из-за него терялась клавиша, которую окно не успело принять. Буква или пробел не доходили до экрана, а замена слова стирала на один символ больше — и съедала пробел перед словом: «привет мир» превращалось в «приветмир». Чаще всего так выходило в режиме «чинить на лету». Запасной вызов убран; проверка показала, что раскладку чужого окна он и не переключал.",
                "Быстрый набор больше не ломает замену. Она занимает 20–50 мс, и буква или пробел, нажатые в этот момент, раньше попадали в середину замены: оставалась лишняя буква, пропадала следующая, буквы обгоняли Enter («gпривет ир», «Приветм» и перенос строки не там). Теперь на время замены нажатия придерживаются и сразу после неё досылаются в том же порядке — уже в новой раскладке, поэтому хвосты вида «привtn» тоже стали редкостью.",
                "Слово проверяется сразу на пробеле, а не через 30 мс, как раньше: за это время успевала набраться первая буква следующего слова, и проверка брала её вместо слова, которое нужно было чинить.",
                "Пробел, Enter и Tab вместе с Ctrl, Alt или Win больше не считаются набранным пробелом: Win+Пробел, Ctrl+Пробел, Alt+Tab ничего не печатают, а программа думала, что пробел на экране есть. То же с Alt+буква. Когда слово чинится перед отправкой по Ctrl+Enter, программа на время замены сама отпускает Ctrl — иначе её Backspace означал бы «стереть слово целиком».",
                "Строки длиннее 40 символов без пробелов (адреса, ключи, текст, вставленный другой программой) сами больше не переключаются.",
                "Всё проверено сквозным тестом на настоящем движке: своё окно, нажатия с точными задержками — буква через 4–85 мс после пробела, набор с 22–45 мс между клавишами, Enter, хоткей. Прежняя сборка на быстром наборе не прошла ни одного прогона из шести, новая прошла все.",
            ],
            En:
            [
                "The space between words no longer disappears when the layout is switched automatically. The main cause was in the switch itself: besides the regular request to the window, the program made an extra “fallback” Windows call, and it made Windows drop a key the window had not picked up yet. A letter or a space never reached the screen, while the word replacement deleted one character too many — eating the space before the word: “привет мир” became “приветмир”. It happened most often in “fix on the fly” mode. The fallback call is gone; a check showed it never switched another window’s layout anyway.",
                "Fast typing no longer breaks a replacement. It takes 20–50 ms, and a letter or a space pressed during that time used to land in the middle of it: a stray letter stayed, the next one vanished, letters overtook Enter. Now keystrokes are held for the duration of the replacement and re-sent right after it in the same order — already in the new layout, so tails like “привtn” have become rare too.",
                "A word is checked right on the space instead of 30 ms later: in that time the first letter of the next word used to arrive, and the check picked it up instead of the word that needed fixing.",
                "Space, Enter and Tab together with Ctrl, Alt or Win are no longer counted as a typed space: Win+Space, Ctrl+Space, Alt+Tab print nothing, yet the program believed a space was on the screen. Same for Alt+letter. When a word is fixed before sending with Ctrl+Enter, the program releases Ctrl itself for the duration — otherwise its Backspace would mean “delete the whole word”.",
                "Strings longer than 40 characters without spaces (addresses, keys, text injected by another program) are no longer switched automatically.",
                "All of this was verified with an end-to-end test on the real engine: its own window, keystrokes with exact delays — a letter 4–85 ms after the space, typing with 22–45 ms between keys, Enter, the hotkey. The previous build failed all six fast-typing runs; the new one passed them all.",
            ]),
        new Release("1.0.23",
            Ru:
            [
                "Новая основная модель диктовки — GigaAM v4 (Сбер, ноябрь 2026). Русский и английский в одной модели: «задеплоил на staging», «проверил SSD» распознаются без переключения языка. Сама ставит знаки препинания и заглавные. По замерам Сбера ошибок на русской речи в полтора раза меньше, чем у v3, на технической лексике — втрое; на нашей проверке она ещё и быстрее: 0,15–0,25 с на фразу в 10 секунд. Скачивается в «Диктовке» (~245 МБ); если язык отмечен у нескольких моделей, работает та, что выше в списке, так что v4 сама встаёт на место v3. GigaAM v3 осталась в каталоге запасной.",
                "GigaAM Multilingual v2 — 21 язык в одной модели, среди них испанский и португальский (~775 МБ). По умолчанию ей отданы эти два языка, русский и английский остаются за v4.",
                "Для этих моделей написан собственный движок распознавания: готовые библиотеки их пока не поддерживают. Звук превращается в спектрограмму, проходит энкодер и декодер на ONNX Runtime — всё внутри программы и полностью офлайн. Спектрограмма сверена с эталонной до последнего знака. Файлы моделей качаются с закреплённой версии и проверяются по контрольной сумме SHA-256: подменённый или побитый файл не установится.",
                "Новые модели обучены на отрывках до 30 секунд, поэтому диктовку длиннее 28 секунд движок сам режет по паузам и распознаёт кусками — текст выходит цельным.",
                "Настройки больше не пропадают после зависания или обрыва питания. Раньше сбой в момент записи мог оставить файл настроек забитым нулями, и программа молча стартовала с заводскими. Теперь файл сбрасывается на диск до подмены, прошлая версия хранится рядом (settings.json.bak) и подхватывается сама, если основной файл не читается.",
                "У установщика появилась фоновая музыка — та же, что у TeraCalendar. Кнопка «Звук» внизу слева выключает и включает её; при тихой установке музыки нет. В саму программу файл не попадает.",
            ],
            En:
            [
                "New main dictation model — GigaAM v4 (Sber, November 2026). Russian and English in a single model: mixed phrases are recognised without switching the language. It inserts punctuation and capitals on its own. By Sber’s figures it makes one and a half times fewer errors on Russian speech than v3, and three times fewer on technical vocabulary; in our check it is also faster: 0.15–0.25 s for a 10-second phrase. Download it under “Dictation” (~245 MB); when several models have the same language ticked, the one higher on the list does the work, so v4 takes over from v3 by itself. GigaAM v3 stays in the catalogue as a fallback.",
                "GigaAM Multilingual v2 — 21 languages in one model, Spanish and Portuguese among them (~775 MB). By default it gets those two; Russian and English stay with v4.",
                "These models run on our own recognition engine: ready-made libraries do not support them yet. Audio becomes a spectrogram and passes through the encoder and decoder on ONNX Runtime — all inside the program and fully offline. The spectrogram matches the reference to the last digit. Model files are downloaded from a pinned revision and verified by SHA-256: a tampered or damaged file will not install.",
                "The new models are trained on clips of up to 30 seconds, so the engine splits dictation longer than 28 seconds at pauses and recognises it in pieces — the text comes out whole.",
                "Settings no longer vanish after a freeze or a power cut. A failure at the moment of writing could leave the settings file filled with zeros, and the program silently started with factory defaults. Now the file is flushed to disk before it is swapped in, the previous version is kept next to it (settings.json.bak) and is picked up automatically if the main file cannot be read.",
                "The installer now has background music — the same as TeraCalendar’s. The “Sound” button at the bottom left turns it off and on; silent installs stay silent. The file is not copied into the program.",
            ]),

        new Release("1.0.22",
            Ru:
            [
                "Исключения теперь работают и «на лету». Режим «чинить на лету» решает по первым четырём буквам, не дожидаясь пробела, — и раньше он в списки не заглядывал вовсе: «ссдшники» переворачивалось в «ccli…» на четвёртой букве, даже если слово только что добавили, и помогал будто бы только перезапуск. Теперь живой фикс сверяется с исключениями, выученными словами и аббревиатурами — и с целым словом, и с его началом: «ссдш» не тронут, если в списке есть «ссдшники». Добавленное действует сразу, без перезапуска.",
                "Слова от аббревиатур — «ссдшники», «ссдшный», «бдшка», «пкшный» — бережём вместе с самой аббревиатурой, в любом регистре. Достаточно, чтобы в списке аббревиатур или исключений была основа («ссд», «бд»): строчные «ссдшники» больше не ломаются, а набранное не в той раскладке «ccliybrb» чинится в «ссдшники».",
                "По правому клику на таком слове поп-ап предлагает два пункта: добавить само слово или сразу аббревиатуру («ССД») — тогда защищено всё семейство. В стартовый список добавлены «ССД» и «ХДД».",
            ],
            En:
            [
                "Exceptions now work on the fly too. “Fix on the fly” decides on the first four letters without waiting for a space — and it never consulted the lists before: “ссдшники” flipped to “ccli…” on the fourth letter even right after being added, so only a restart seemed to help. The live fix now checks exceptions, learned words and abbreviations — the whole word and its beginning alike: “ссдш” is left alone when “ссдшники” is on a list. Additions take effect at once, no restart.",
                "Words built on abbreviations — “ссдшники”, “ссдшный”, “бдшка”, “пкшный” — are protected along with the abbreviation itself, in any case. It is enough to have the stem (“ссд”, “бд”) on the abbreviation or exception list: lower-case “ссдшники” no longer breaks, and “ccliybrb” typed in the wrong layout is fixed into “ссдшники”.",
                "Right-clicking such a word now offers two items: add the word itself, or the abbreviation (“ССД”) straight away — which protects the whole family. “ССД” and “ХДД” were added to the starter list.",
            ]),

        new Release("1.0.21",
            Ru:
            [
                "Технические аббревиатуры больше не ломаются. «ПК», «ОС», «ТЗ» раньше уезжали в «GR», «JC», «NP» — их двухбуквенная пара случайно находилась в английском словаре. Теперь в «Исключениях» есть раздел «Технические аббревиатуры»: стартовый список из шестидесяти ходовых (БД, СУБД, ОЗУ, ГОСТ, ИНН, ЭЦП…) плюс свои. Набранная верно аббревиатура не трогается, набранная не в той раскладке — чинится в неё: «<L» → «БД», «GR» → «ПК».",
                "И общее правило для тех, что в список не попали: короткое слово ЗАГЛАВНЫМИ кириллицей (2–5 букв — «СХД», «ЛКМ») не переключается. Исключение одно — когда это явно английское слово при залипшем Caps Lock: «РУДДЩ» по-прежнему станет «HELLO».",
                "Список лежит в файле abbreviation-words.txt рядом с остальными, правится в отдельном окне или Блокнотом. Выключатель «Беречь аббревиатуры» возвращает прежнее поведение.",
            ],
            En:
            [
                "Technical abbreviations no longer get mangled. “ПК”, “ОС”, “ТЗ” used to turn into “GR”, “JC”, “NP” — their two-letter counterpart happened to be in the English dictionary. Exceptions now have a “Technical abbreviations” section: a starter list of sixty common ones (БД, СУБД, ОЗУ, ГОСТ, ИНН, ЭЦП…) plus your own. An abbreviation typed correctly is left alone; typed in the wrong layout it is fixed into it: “<L” → “БД”, “GR” → “ПК”.",
                "And a general rule for the ones not on the list: a short ALL-CAPS Cyrillic word (2–5 letters — “СХД”, “ЛКМ”) is not switched. The one exception is a plainly English word typed with Caps Lock stuck: “РУДДЩ” still becomes “HELLO”.",
                "The list lives in abbreviation-words.txt next to the others and is edited in its own window or in Notepad. The “Protect abbreviations” switch brings back the old behaviour.",
            ]),

        new Release("1.0.20",
            Ru:
            [
                "У каждой установленной модели распознавания появились галочки «Распознаёт: Русский · English · Español · Português». Так вы сами решаете, кому отдать какой язык: например, русский — GigaAM, а английский с испанским и португальским — Parakeet или Whisper. Когда язык диктовки известен (выбран в настройке или взят из раскладки), берётся та модель, за которой он закреплён; «Авто» по-прежнему работает активной моделью. Галочка языка, которого модель не умеет (GigaAM — только русский), показана, но выключена.",
                "Модели теперь работают параллельно: все, за которыми закреплены языки, лежат в памяти одновременно и переключаются мгновенно. Раньше жила одна, и каждая смена языка диктовки — русская раскладка → английская — платила секунду-полторы за перезагрузку. Кнопка «Использовать» стала «По умолчанию»: она выбирает модель только для языка «Авто», остальные языки идут по галочкам. Удаление модели выгружает только её. В памяти держится не больше четырёх, лишние уходят по давности.",
                "В настройках голосового набора теперь видно, где лежат модели (путь можно скопировать), и есть кнопка «Открыть папку».",
                "Диктовка перестала слепо начинать с заглавной. Перед вставкой программа смотрит, что уже стоит перед курсором: после точки, восклицательного или вопросительного знака и в начале поля — заглавная остаётся; после запятой, слова, двоеточия, тире — первая буква становится строчной, фраза продолжает предложение. Аббревиатуры («USB», «ПТСР») не трогаются. Если курсор стоит вплотную к слову или знаку, перед надиктованным добавляется пробел — «слово,Фраза» больше не слипается. Контекст читается через UI Automation, буфер обмена не задействован.",
                "Вместе с выключателем «Язык независимо от раскладки» это даёт полную схему: раскладка → язык → модель, и всё это настраивается, а не зашито.",
                "Убран щелчок в начале и в конце звуковых меток. Причин было две: тон обрывался посреди волны на заметной громкости (теперь последние 10 мс плавно сведены в ноль), а звуковой поток открывался и закрывался впритык к звуку — переходной «пук» драйвера приходился на первый и последний отсчёт (теперь по краям добавлена тишина, и он тонет в ней).",
                "Списки слов — исключения, «всегда переключать», выученные — переехали из настроек в отдельные окна: поиск, добавление, удаление по Delete, счётчик. В самих настройках осталась строка «Слов: N» с кнопками. Россыпь чипов на сотне слов превращалась в простыню.",
                "Сами списки теперь хранятся в обычных текстовых файлах рядом с настройками — ignored-words.txt, force-swap-words.txt, learned-words.txt, по слову на строку. Кнопка «Открыть файл» показывает их в Блокноте; сохранил — программа перечитала сама. Удобно чистить, переносить, держать в бэкапе. Старые списки из settings.json переносятся при первом запуске.",
                "Поп-ап «Добавить в исключения» перестал выскакивать по правому клику где попало — на тексте веб-страницы, в сообщениях чатов, на подписях. Теперь только там, куда реально можно печатать: поле ввода, textarea, редактируемый документ.",
                "В настройках голосового набора появился раздел «Голосовой набор Windows (Win+H)». Выключатель «Отключить» — Win+H больше не открывает системное окно диктовки (глотается сразу, а после перезахода в Windows блокируется и в проводнике), «распознавание речи в сети» выключается; обратимо тем же выключателем. Кнопка «Удалить…» снимает речевые языковые пакеты Windows (нужны права администратора, перезагрузка) — само окно Win+H из системы вырезать нельзя, оно часть панели эмодзи, но оно будет отключено. Обе галочки есть и в установщике.",
            ],
            En:
            [
                "Every installed recognition model now has “Recognises: Русский · English · Español · Português” tick boxes. You decide which model takes which language: say, Russian to GigaAM and English, Spanish and Portuguese to Parakeet or Whisper. When the dictation language is known (chosen in settings or taken from the layout) the model that has it ticked is used; “Auto” still goes to the active model. A tick for a language the model cannot do (GigaAM is Russian-only) is shown but disabled.",
                "Models now run in parallel: all that have languages assigned stay in memory at once and switch instantly. There used to be just one, and every change of dictation language — Russian layout → English — paid a second or so for a reload. The “Use” button became “Make default”: it picks the model for “Auto” only, other languages follow the ticks. Deleting a model unloads only that one. No more than four are kept in memory; the least recently used goes first.",
                "Voice typing settings now show where the models live (the path can be copied) and have an “Open folder” button.",
                "Dictation no longer blindly starts with a capital. Before inserting, the program looks at what already precedes the cursor: after a full stop, an exclamation or question mark, or at the start of the field the capital stays; after a comma, a word, a colon or a dash the first letter is lowered and the phrase continues the sentence. Abbreviations (“USB”, “PTSD”) are left alone. If the cursor sits flush against a word or a mark, a space is added before the dictated text — “word,Phrase” no longer sticks together. The context is read through UI Automation; the clipboard is not involved.",
                "Together with the “Language independent of layout” switch this completes the chain: layout → language → model, all of it configurable rather than hard-wired.",
                "Removed the click at the start and end of the sound cues. Two causes: the tone was cut mid-wave at audible volume (the last 10 ms now fade smoothly to zero), and the audio stream opened and closed flush against the sound, so the driver's transient pop landed on the first and last sample (silence is now padded on both sides and the pop drowns in it).",
                "Word lists — exceptions, “always switch”, learned — moved out of the settings page into their own windows: search, add, delete with the Delete key, a counter. Settings keep a single “Words: N” row with buttons. A scatter of chips turned into a wall once the list hit a hundred words.",
                "The lists themselves are now plain text files next to the settings — ignored-words.txt, force-swap-words.txt, learned-words.txt, one word per line. “Open file” shows them in Notepad; save, and the program re-reads them on its own. Easy to clean, move, back up. Old lists from settings.json are migrated on first run.",
                "The “Add to exceptions” pop-up no longer appears on a right-click just anywhere — on web page text, chat messages, labels. Only where you can actually type: an input field, a textarea, an editable document.",
                "Voice typing settings gained a “Windows voice typing (Win+H)” section. The “Disable” switch — Win+H no longer opens the system dictation window (swallowed immediately, and blocked in Explorer too after signing in again), “online speech recognition” is turned off; reversible with the same switch. The “Remove…” button strips the Windows speech language packs (administrator rights, reboot) — the Win+H window itself cannot be cut out of the system, it is part of the emoji panel, but it will be disabled. Both options are also offered in the installer."]),

        new Release("1.0.19",
            Ru:
            [
                "В голосовом наборе появился выключатель «Язык независимо от раскладки». Включён (как было) — распознаю на языке из настройки подключёнными моделями. Выключен — язык беру из раскладки в момент нажатия хоткея: русская → русский, английская → английский, испанская и португальская — тоже, любая другая → авто. Раскладку и так переключают под язык фразы, так что теперь можно не ходить в настройки за языком диктовки.",
            ],
            En:
            [
                "Voice typing gained a “Language independent of layout” switch. On (as before) — I recognise in the language from settings with the installed models. Off — the language comes from the keyboard layout at the moment the hotkey is pressed: Russian → Russian, English → English, Spanish and Portuguese likewise, anything else → auto. You switch the layout for the phrase's language anyway, so there is no need to visit settings for the dictation language any more.",
            ]),

        new Release("1.0.18",
            Ru:
            [
                "Правый клик по слову в любом текстовом поле — браузере, редакторе, да где угодно — теперь предлагает пункт «Добавить в исключения «Тыры-пыры»»: слово больше никогда не трогается, набирается ровно так, как показано на экране. Это прямая альтернатива обучению на отмене для случаев, когда откат мышью или правкой не засчитывается. Выключатель — в настройках, разделе «Исключения».",
                "Исправление раскладки в начале предложения теперь само ставит заглавную: если перед словом стоит точка, восклицательный или вопросительный знак — или это начало поля, — первая буква поднимается, даже если набрана строчной. Опускать заглавные программа не станет никогда: «Сергей» и «Москва» в середине фразы останутся с большой буквы. Если вы кликнули мышью в середину текста и начали набирать заново, программа смотрит, что на самом деле стоит перед курсором, а не ставит заглавную наугад; не смогла посмотреть — оставит, как набрано. Аббревиатуры и технические слова (sql, usb и т.п.) это правило не трогает совсем.",
            ],
            En:
            [
                "Right-clicking a word in any text field — a browser, an editor, anywhere — now offers an “Add to Tyrypyry exceptions” item: the word is never touched again and is typed exactly as shown on screen. This is a direct alternative to undo-learning for cases where a mouse-driven or edit-based undo doesn't get picked up. A switch to turn it off lives in Settings → Exceptions.",
                "A layout fix at the start of a sentence now capitalises on its own: if the word follows a full stop, an exclamation or question mark — or sits at the start of the field — its first letter is raised even when typed in lowercase. The program never lowers a capital: “Sergey” and “Moscow” mid-sentence stay capitalised. If you click into the middle of a text and start retyping, it checks what actually precedes the cursor instead of guessing; if it cannot look, the word stays as typed. Abbreviations and technical words (sql, usb, etc.) are left untouched by this.",
            ]),

        new Release("1.0.17",
            Ru:
            [
                "Лог перестал забиваться одной и той же строкой. Таблица раскладок перестраивается раз в минуту, и каждый раз в лог шла запись «таблица построена» — одиннадцать тысяч одинаковых строк за две недели, 88% файла, из-за чего лог в 1 МБ хранил историю меньше недели. Теперь запись появляется только когда раскладки в системе действительно изменились.",
                "Строка про несовпавшее сокращение тоже присмирела: она пишется лишь для слов, подходящих сокращениям по длине, и не чаще раза в пять секунд — а не на каждое набранное слово.",
            ],
            En:
            [
                "The log is no longer flooded with one and the same line. The layout table is rebuilt once a minute, and every rebuild logged “table built” — eleven thousand identical lines in two weeks, 88% of the file, so the 1 MB log kept less than a week of history. The line now appears only when the system layouts have actually changed.",
                "The “snippet didn’t match” line calmed down too: it is written only for words whose length fits a snippet, and at most once every five seconds — not for every typed word.",
            ]),

        new Release("1.0.16",
            Ru:
            [
                "Скачивание модели теперь можно прервать: рядом с полосой прогресса есть кнопка «Отмена» — в настройках распознавания, у пакета перевода и в окне знакомства. Недокачанное убирается с диска. Если уйти из раздела и вернуться, прогресс и кнопка на месте, а не пустое «Скачать»; если скачать не удалось из-за сети, программа скажет об этом, а не промолчит.",
                "В разделе «Исключения» появился список «Всегда переключать». Слово из него чинится без оглядки на словарь и статистику: впишите «служб» — и набранное не в той раскладке «cke;,» всегда станет «служб». Список проверялся на каждом слове с первой версии, но добавить в него слово было негде.",
                "Полупрозрачность окна истории диктовок теперь запоминается: окно открывается таким, каким вы его оставили. Раньше ползунок сохранял значение, а при открытии оно не читалось.",
                "Окно знакомства предлагает скачать модель с пунктуацией — ту, что стоит по умолчанию. Раньше оно качало вариант без знаков препинания и делало основным его.",
            ],
            En:
            [
                "A model download can now be interrupted: a “Cancel” button sits next to the progress bar — in recognition settings, on the translation pack and in the welcome window. Partial files are removed. Leaving the section and coming back keeps the progress and the button instead of an empty “Download”; a download that fails because of the network is reported rather than silently dropped.",
                "The “Exceptions” section gained an “Always switch” list. A word from it is fixed regardless of the dictionary and statistics: enter “служб” and “cke;,” typed in the wrong layout always becomes “служб”. The list had been checked on every word since the first release, but there was nowhere to add a word to it.",
                "The translucency of the dictation history window is now remembered: the window opens the way you left it. The slider used to save the value, but nothing read it back on open.",
                "The welcome window offers the punctuated model — the one that is the default. It used to download the variant without punctuation and make it the active one.",
            ]),

        new Release("1.0.15",
            Ru:
            [
                "Исправлено зависание при старте из автозагрузки. Программа запускала schtasks.exe и ждала его, перенаправив вывод, но не читая его — при длинном выводе канал заполнялся, обе стороны ждали друг друга, и старт обрывался до первой строки лога: ни хука клавиатуры, ни распознавания, только мёртвый процесс в памяти. Наличие задачи автозапуска теперь читается из файла, без внешних процессов.",
                "Застрявшую копию больше не нужно искать в диспетчере задач: при следующем запуске программа сама видит, что прежний экземпляр не отвечает, снимает его и занимает его место. Живая копия при этом, как и раньше, просто показывает настройки.",
            ],
            En:
            [
                "Fixed a hang at start from autostart. The program launched schtasks.exe and waited for it with output redirected but never read — on long output the pipe filled up, both sides waited for each other, and startup died before the first log line: no keyboard hook, no recognition, just a dead process in memory. The autostart task is now detected by reading its file, with no external processes.",
                "A stuck copy no longer needs Task Manager: on the next start the program sees the previous instance is unresponsive, stops it and takes its place. A live copy, as before, just shows the settings window.",
            ]),

        new Release("1.0.14",
            Ru:
            [
                "Верные русские слова с ж, б, ю, х, ъ, э, ё, которых нет в словаре («служб», «дружб»), больше не портятся. Эти буквы в английской раскладке — знаки, и при сравнении они выпадали: пять букв «служб» проигрывали трём буквам «cke», и слово превращалось в «cke;,». Сравнение теперь идёт только на равных.",
                "Отмена авто-исправления хоткеем возвращает ровно то, что вы набрали. Раньше слово пересчитывалось назад по правилам и на буквах ж/б получалось «слу;,» вместо «служб». Теперь программа помнит оригинал и возвращает его как есть — 4 секунды после правки.",
            ],
            En:
            [
                "Correct Russian words with ж, б, ю, х, ъ, э, ё that are missing from the dictionary (“служб”, “дружб”) are no longer damaged. In the English layout those letters are punctuation and dropped out of the comparison, so five letters lost to three and the word became “cke;,”. The comparison is now only made on equal terms.",
                "Undoing an auto-fix with the hotkey now restores exactly what you typed. The word used to be recomputed backwards by the rules and came out as “слу;,” — now the program remembers the original and puts it back verbatim, for 4 seconds after the fix.",
            ]),

        new Release("1.0.13",
            Ru:
            [
                "Whisper large-v3-turbo больше не тянет лишние 2,6 ГБ. Вместе с моделью качался файл внешних весов, нужный только неквантованной сборке, — а мы работаем на квантованной, она самодостаточна. Было 3,3 ГБ, стало 1 ГБ. У кого он уже скачан, программа удалит его при первом запуске.",
                "Появилась модель Parakeet TDT v3 (NVIDIA) — 25 языков в одной, включая испанский, португальский, русский и английский, со знаками препинания и заглавными. Скачивается по кнопке, ~670 МБ. Для русского по-прежнему лучше GigaAM v3, поэтому Parakeet — дополнение, а не замена.",
                "В выборе языка диктовки добавились испанский и португальский. Если выбран язык, которого GigaAM не знает, программа сама возьмёт установленную многоязычную модель.",
                "Модель с пунктуацией теперь качается из официального репозитория вместо стороннего зеркала. Файлы те же, но у официального есть лицензия и он не исчезнет.",
                "Размеры моделей в списке приведены к настоящим: они были занижены.",
            ],
            En:
            [
                "Whisper large-v3-turbo no longer pulls an extra 2.6 GB: the external-weights file is only needed by the non-quantised build, and we use the quantised one. 3.3 GB became 1 GB, and an already downloaded copy is cleaned up on the next start.",
                "Added Parakeet TDT v3 (NVIDIA) — 25 languages in one model, including Spanish, Portuguese, Russian and English, with punctuation and capitals. ~670 MB, downloaded on demand. GigaAM v3 is still better for Russian, so Parakeet is an addition, not a replacement.",
                "Spanish and Portuguese added to the dictation language picker; a language GigaAM does not know now falls back to an installed multilingual model.",
                "The punctuated model is fetched from the official repository instead of a third-party mirror.",
                "Model sizes in the list now match reality — they were understated.",
            ]),

        new Release("1.0.12",
            Ru:
            [
                "После отмены автозамены то же сокращение снова работает сразу. Запрет на повторное раскрытие нужен ровно на один момент — не дать следующему пробелу вернуть отменённое, — а снимался он только при переходе в другое окно: до тех пор сокращение молча не срабатывало.",
                "Длинные замены (адрес сайта, подпись) больше не улетают в чат недопечатанными: придержанный Enter теперь досылается через ту же очередь, что и печать, а не по таймеру, который на длинной строке успевал её обогнать.",
                "Отправка по Ctrl+Enter — как в Телеграме — тоже придерживается: раньше замена там не успевала сработать.",
            ],
            En:
            [
                "After undoing an expansion the same shortcut works again right away. The re-expansion block is needed for a single moment — so the next space does not bring the undone text back — but it used to be lifted only when you switched windows.",
                "Long expansions (a site address, a signature) are no longer sent half-typed: the held Enter now goes through the same queue as the typing instead of a timer that could outrun it.",
                "Ctrl+Enter submission — as in Telegram — is held as well.",
            ]),

        new Release("1.0.11",
            Ru:
            [
                "Автозамену теперь можно отменить. Сразу после раскрытия сокращения — Backspace или тот же хоткей переключения (по умолчанию правый Ctrl): на экран вернётся исходное сокращение. Четыре секунды на решение; дальше Backspace снова работает как Backspace, а хоткей — как переключение раскладки. Откатанное сокращение повторно не разворачивается, пока вы не уйдёте в другое место.",
                "Исправлено при отправке по Enter: программа считала на один символ больше, чем есть на экране, и вместе со словом стирала букву перед ним. Ошибка появилась вместе с удержанием Enter и жила с версии 1.0.5.",
            ],
            En:
            [
                "Snippet expansion can be undone. Right after it fires, press Backspace or the switch hotkey (right Ctrl by default) and the original shortcut comes back. Four seconds to decide; after that Backspace is Backspace again. The undone shortcut is not re-expanded until you move elsewhere.",
                "Fixed on the Enter path: the program counted one character more than was on screen and deleted a letter in front of the word along with it. The bug arrived with the Enter hold in 1.0.5.",
            ]),

        new Release("1.0.10",
            Ru:
            [
                "Автозамена теперь видна в логе: и когда сокращение развернулось, и когда слово не совпало ни с одним. Раньше по логу нельзя было отличить «сокращения нет» от «замена не дошла до проверки» — а это первое, что нужно знать, когда что-то не срабатывает. Сам текст в лог по-прежнему не пишется, только длины.",
            ],
            En:
            [
                "Snippets are now visible in the log: both when an expansion fires and when a word matched nothing. Before, the log could not tell “no such snippet” from “the replacement never got that far”. The text itself is still never logged — only lengths.",
            ]),

        new Release("1.0.9",
            Ru:
            [
                "Автозамена сокращений успевает сработать при отправке по Enter. Раньше «спс» + Enter улетало в чат как «спс», а «спасибо» допечатывалось уже в пустое поле следующим сообщением: Enter уходил в приложение раньше, чем замена. Теперь Enter придерживается на долю секунды — ровно так же, как это давно сделано для починки раскладки.",
            ],
            En:
            [
                "Snippets now make it in time when you submit with Enter. Before, “спс” + Enter went to the chat as “спс”, and the expansion was typed into the next, empty message: Enter reached the app before the replacement. Enter is now held for a fraction of a second, exactly as it already was for layout fixing.",
            ]),

        new Release("1.0.8",
            Ru:
            [
                "Автозапуск теперь переключается прямо из меню у часов — за ним больше не нужно ходить в настройки. Галка показывает не то, что записано в настройках, а то, что реально стоит в системе: если автозапуск сняли снаружи, это будет видно.",
            ],
            En:
            [
                "Launch at login is now switched right from the tray menu — no need to open settings for it. The checkmark reflects the actual state in the system, not the stored setting.",
            ]),

        new Release("1.0.7",
            Ru:
            [
                "Две заглавные подряд в начале слова теперь исправляются: «ПРивет» → «Привет», «ЧТобы» → «Чтобы», «THis» → «This». Это когда Shift отпущен на полбуквы позже, чем нужно.",
                "Аббревиатуры при этом не страдают. Правило проверяет, получилось ли настоящее слово, поэтому «ИТшник», «ЗПшка», «PRщик», «ГОСТы», «MHz», «IDs», «IEnumerable», «LShift», «ВКонтакте» остаются как есть. На корпусе из 99 таких токенов не испорчено ни одного.",
                "Регистр чинится той же заменой, что и раскладка: «GHbdtn» сразу становится «Привет», без промежуточного «ПРивет».",
                "Выключается тумблером «Две заглавные подряд» в разделе «Переключение».",
            ],
            En:
            [
                "Two capitals in a row at the start of a word are fixed now: “THis” → “This”, “ПРивет” → “Привет”. That is the case when Shift was released half a letter too late.",
                "Abbreviations are safe. The rule checks that the result is a real word, so “ИТшник”, “PRщик”, “ГОСТы”, “MHz”, “IDs”, “IEnumerable”, “LShift” are left alone — zero damage on a corpus of 99 such tokens.",
                "The case is fixed in the same replacement as the layout: “GHbdtn” becomes “Привет” at once.",
                "Turn it off with the “Two capitals in a row” switch under Switching.",
            ]),

        new Release("1.0.6",
            Ru:
            [
                "Слова через дефис чинятся. Раньше не чинилось НИ ОДНО: дефис лежит на одной клавише в обеих раскладках, буквой не считался — и весь токен отбрасывался. Теперь «rnj-nj» → «кто-то», «bp-pf» → «из-за», «rfrjq-nj» → «какой-то», «gjxtve-nj» → «почему-то». Решение принимается по половинам, и та половина, что весомее по словарю, побеждает.",
                "«e-mail», «t-shirt», «web-camera» при этом остаются собой: половина, которая является настоящим английским словом, запрещает конверсию.",
                "Программа научилась узнавать собственное имя: «nshs-gshs» → «тыры-пыры». В словарях его нет и быть не может — название нарочито бессмысленное, статистика считает его невозможным в обоих языках. Пришлось сказать отдельно.",
            ],
            En:
            [
                "Hyphenated words are fixed now. Not a single one was fixed before: the hyphen sits on the same key in both layouts, was not counted as a letter, and the whole token was dropped. Now “rnj-nj” → “кто-то”, “bp-pf” → “из-за”. The decision is made per half, and the half with more dictionary weight wins.",
                "“e-mail”, “t-shirt” and “web-camera” stay as they are: a half that is a real English word forbids the conversion.",
                "The program learned to recognise its own name: “nshs-gshs” → “тыры-пыры”. No dictionary contains it — the name is deliberate nonsense, and the statistics rightly call it impossible in both languages.",
            ]),

        new Release("1.0.5",
            Ru:
            [
                "Адреса сайтов и почта наконец чинятся. «штеудюсщь» становится «intel.com», «пщщпду.сщь» — «google.com», «гыук\"ьфшдюкг» — «user@mail.ru». Раньше такой текст не исправлялся вообще: точка внутри слова отбраковывала его целиком, а ни один словарь адресов не содержит. Точку в адресе можно набирать любой из двух клавиш — программа понимает обе.",
                "Enter в адресной строке и в чате теперь придерживается на несколько десятых доли секунды: слово чинится ДО отправки, а не после. Раньше браузер успевал уйти на поиск по кракозябрам. Отключается тем же тумблером «Enter» в разделе «Переключение».",
                "«lf» и «lf?» снова превращаются в «да» и «да,»: сочетание «lf» лежит в английском словаре как технический токен, и защита валидных слов держала его намертво.",
                "Русский текст с точкой при этом не пострадал: «вес.кг», «см.гл», «цена.шт», «стр.15», «ул.Ленина» остаются как есть — если обе половины словарные русские слова, это не адрес.",
            ],
            En:
            [
                "Web addresses and e-mail are fixed at last: “штеудюсщь” becomes “intel.com”, “пщщпду.сщь” becomes “google.com”. Such text was never fixed before — a dot inside the token rejected it outright, and no dictionary contains addresses.",
                "Enter in the address bar and in chats is now held for a fraction of a second: the word is fixed BEFORE it is submitted, not after. Turn it off with the same “Enter” switch under Switching.",
                "“lf” and “lf?” turn into “да” and “да,” again: “lf” sits in the English dictionary as a technical token, and the valid-word guard held it forever.",
                "Russian text with a dot is untouched: “вес.кг”, “см.гл”, “стр.15” stay as they are — if both halves are dictionary Russian words, it is not an address.",
            ]),

        new Release("1.0.4",
            Ru:
            [
                "Знаки препинания теперь тоже переезжают по клавише. Русская запятая живёт на клавише, где в английской раскладке стоит «?», — поэтому «lf?» превращается в «да,», а не в «да?». Так же чинятся «$» → «;», «^» → «:», «&» → «?». А точка и запятая, набранные по-английски, остаются собой: напротив них в русской раскладке буквы, значит вы имели в виду сам знак.",
                "Главное: программа больше не ломает верный английский текст перед точкой. «here.» превращалось в «руку.», «it.» — в «шею», «the,» — в «еру,»: слово со знаком не находилось в словаре, и защита валидных слов не срабатывала. Теперь слово ищется и со знаком, и без него.",
                "Заглавные буквы, живущие на клавишах знаков, перестали быть невидимыми: «{jnz» → «Хотя», «:tyf» → «Жена», «GJL}TPL» → «ПОДЪЕЗД». Раньше такие слова — а это всё, что начинается на Х, Ж, Э, Ъ, Б, Ю, Ё, — не исправлялись вовсе.",
                "Слово, набранное по-английски в русской раскладке и законченное запятой, наконец чинится: «руддщб» → «hello,».",
                "Буква на клавише знака больше не теряется: «([kt,» → «(хлеб» (было «(хле,»), «e;!» → «уж!».",
                "Перевод выделенного текста по хоткею перестал портить знаки между словами: «привет, мир.» больше не превращается в «ghbdtn? vbh/».",
                "Автозамена сокращений стала действительно раскладко- и регистро-независимой: сокращение «т.д.» срабатывает и когда те же клавиши нажаты в английской раскладке, а «хз» — и когда набрано капсом.",
            ],
            En:
            [
                "Punctuation now travels by key as well. The Russian comma lives where the English layout has “?”, so “lf?” becomes “да,” rather than “да?”. Same for “$” → “;”, “^” → “:”, “&” → “?”. A dot or comma typed in English stays itself: those keys carry Russian letters, so you clearly meant the mark.",
                "The big one: correct English text before a period is no longer destroyed. “here.” used to become “руку.”, “it.” became “шею”: a word with a mark attached was never found in the dictionary, so the valid-word guard never fired.",
                "Capital letters living on punctuation keys stopped being invisible: “{jnz” → “Хотя”, “GJL}TPL” → “ПОДЪЕЗД”. Every Russian word starting with Х, Ж, Э, Ъ, Б, Ю, Ё was previously left untouched.",
                "A word typed in English inside the Russian layout and ended with a comma is fixed at last: “руддщб” → “hello,”.",
                "A letter sitting on a punctuation key is no longer lost: “([kt,” → “(хлеб” (was “(хле,”), “e;!” → “уж!”.",
                "Selection translation no longer mangles marks between words: “привет, мир.” is not turned into “ghbdtn? vbh/” any more.",
                "Snippets became truly layout- and case-independent: “т.д.” fires when the same keys are pressed in English, and “хз” fires when typed in caps.",
            ]),

        new Release("1.0.3",
            Ru:
            [
                "Аббревиатуры через точку больше не портятся: «C.I.D.», «U.S.A.», «e.g.» набраны верно — и такими и остаются. Раньше точка внутри слова считалась буквой «ю» на той же клавише, и статистика объявляла верное английское слово невозможным.",
                "Ручное переключение по хоткею перестало превращать концевую точку в слэш: «C.I.D.» больше не становится «C.I.D/». Точка в конце слова — это точка, а не буква.",
                "Из-за той самой точки не работало и обучение: возвращённое слово не совпадало с оригиналом до последнего символа, и откат не засчитывался. Теперь три отката подряд снова доводят слово до выученных.",
                "«Чинить на лету» больше не портит хвост, дописанный уже в правильной раскладке: ремонт срабатывает только когда хвост действительно набран в старой.",
                "Автозамена сокращений наконец раскладко-независима на деле, а не на словах: сокращение со знаками препинания («p.s.») ловилось только в той раскладке, в которой было заведено. Теперь «p.s.» и «ЗюЫю» — одно и то же, как и задумано.",
            ],
            En:
            [
                "Dotted abbreviations are safe now: “C.I.D.”, “U.S.A.”, “e.g.” typed correctly stay that way. A dot inside a word used to count as the letter “ю” on the same key, so the statistics declared a correct English word impossible.",
                "The manual hotkey no longer turns a trailing dot into a slash: “C.I.D.” does not become “C.I.D/” any more.",
                "That same dot broke learning: the restored word did not match the original to the last character, so the undo was never counted. Three undos in a row lead to a learned word again.",
                "“Fix on the fly” no longer corrupts a tail typed in the already-correct layout: the repair now fires only when the tail really came in the old one.",
                "Snippets are finally layout-independent in practice: a trigger with punctuation (“p.s.”) matched only in the layout it had been created in. Now “p.s.” and “ЗюЫю” are the same thing, as intended.",
            ]),

        new Release("1.0.2",
            Ru:
            [
                "В подсказке о правах администратора кнопка больше не обрезается: подпись «Перезапустить с правами администратора» не влезала в баннер и теряла начало. Кнопки в баннерах теперь переносятся на строку ниже, а не вылезают за край.",
            ],
            En:
            [
                "The administrator hint no longer clips its button: the long label did not fit the banner and lost its beginning. Banner buttons now wrap to the next line instead of overflowing.",
            ]),

        new Release("1.0.1",
            Ru:
            [
                "В папке установленной программы больше не остаётся исполняемый файл прежней версии: в установщик 1.0 он попал по ошибке, и запустить можно было старую сборку. Заодно установщик стал меньше — отладочные символы в него больше не кладутся.",
                "Кнопка «Исходный код» в «О программе» снова ведёт на исходный проект, а не на битую ссылку.",
            ],
            En:
            [
                "The program folder no longer keeps the previous version's executable: it slipped into the 1.0 installer by mistake, so the old build could still be launched. The installer also got smaller — debug symbols are no longer packaged.",
                "The “Source code” button in About points at the upstream project again instead of a broken link.",
            ]),

        new Release("1.0",
            Ru:
            [
                "Первый выпуск «Тыры-пыры» для Windows. Программа сама исправляет неверную раскладку: набрали «ghbdtn» — молча стало «привет». Двусторонне, RU↔EN, по словарю, статистике буквосочетаний и контексту фразы. Буфер обмена при этом не участвует вовсе.",
                "Ручное переключение — правый Ctrl: чинит последнее слово, выделенный текст или просто меняет язык. Промахнулись — нажмите ещё раз, и слово вернётся как было.",
                "Обучение на отмене: три отката одного и того же слова — и программа запомнит его навсегда. Видно, по каким словам откаты уже копятся.",
                "Голосовой набор со знаками препинания: модель GigaAM v3 от СберДевайсов работает прямо на компьютере, без интернета. Удерживайте правый Alt и говорите.",
                "Перевод выделенного по Ctrl+Alt+T — тоже офлайн, на локальных моделях OPUS-MT.",
                "Автозамена сокращений, исключения по словам и программам, режим для разработчиков, история диктовок с шифрованием, выбор микрофона и колонок, русский и английский интерфейс.",
                "Ничего не уходит в сеть: ни телеметрии, ни аналитики. Интернет нужен только когда вы сами нажимаете «Скачать» на модели.",
            ],
            En:
            [
                "First release of Tyrypyry for Windows. The program fixes the wrong keyboard layout by itself: type “ghbdtn” and it quietly becomes “привет”. Both ways, RU↔EN, by dictionary, letter statistics and phrase context — and the clipboard is never involved.",
                "Manual switching on the right Ctrl: fixes the last word, the selection, or simply flips the language. Missed one? Press again and the word comes back.",
                "Learning from undo: three undos of the same word and the program remembers it for good.",
                "Voice typing with punctuation: the GigaAM v3 model by SberDevices runs right on your computer, offline. Hold the right Alt and speak.",
                "Selection translation on Ctrl+Alt+T — offline too, on local OPUS-MT models.",
                "Snippets, per-word and per-app exceptions, developer mode, encrypted dictation history, microphone and speaker selection, Russian and English interface.",
                "Nothing leaves your machine: no telemetry, no analytics. The network is used only when you press “Download” on a model yourself.",
            ]),

        new Release("прежние версии (под именем Keyboop)",
            Ru:
            [
                "Голосовой набор теперь сам расставляет знаки препинания и заглавные буквы — распознавание идёт на модели GigaAM v3 в варианте с пунктуацией. «привет как дела» превращается в «Привет, как дела?».",
                "В программах, запущенных от имени администратора, Windows скрывает от обычных приложений и нажатия клавиш, и возможность туда печатать. Тыры-пыры замечает такие окна и предлагает перезапуститься с нужными правами — одной кнопкой, после чего работает и переключение, и диктовка.",
                "«Чинить на лету» больше не оставляет слов вида «привtn»: если хвост успел набраться в старой раскладке, он подчищается на границе слова.",
                "Обучение на отмене стало достижимым: раньше на весь откат давалось 4 секунды, и счётчик замирал на первом из трёх. Теперь за 4 секунды нужно лишь начать откат, а каждый его шаг продлевает окно. В настройках видно, по каким словам откаты уже копятся.",
                "Диктовка заработала в собственных окнах Тыры-пыры: одиночный Alt больше не уводит фокус в системное меню окна.",
                "В меню у часов появились списки микрофонов и устройств вывода, и они обновляются при каждом открытии. Звук Тыры-пыры можно направить в отдельные колонки — например, мимо виртуальных кабелей.",
                "Ползунки громкости стали аккуратнее, рядом с ними кнопка прослушивания. Меню у часов рисует сама Windows — оно больше не спорит с системной темой.",
                "Своя иконка у программы и окон, отказ от ответственности в «О программе», ссылки на сайт автора.",
            ],
            En:
            [
                "Voice typing now inserts punctuation and capitals on its own — recognition runs on GigaAM v3 in its punctuated variant.",
                "In apps launched as administrator Windows hides both keystrokes and the ability to type from ordinary programs. Тыры-пыры now detects such windows and offers a one-click restart with matching rights.",
                "“Fix on the fly” no longer leaves words like “привtn”: a tail typed in the old layout is repaired at the word boundary.",
                "Learning from undo became reachable: the 4-second limit now applies only to starting the undo, and every step extends the window. Settings show which words are accumulating undos.",
                "Dictation works inside Тыры-пыры's own windows: a lone Alt no longer moves focus to the window menu.",
                "The tray menu lists microphones and output devices, refreshed every time it opens. Тыры-пыры's sounds can be routed to specific speakers.",
                "Nicer volume sliders with a preview button. The tray menu is drawn by Windows itself and no longer fights the system theme.",
                "Own icon for the program and its windows, a disclaimer in About, links to the author's site.",
            ]),

        new Release("0.2.12",
            Ru:
            [
                "Чиним слова, набранные с концевой буквой б/ю/ж: «yj;» → «нож» (раньше выходило «но;» — терялась буква), «[kt,» → «хлеб».",
                "Чиним слова с цифрой на конце: «ghbdtn2» → «привет2». Короткие технические токены (gj1, h2o) не трогаем.",
            ],
            En:
            [
                "Words ending in б/ю/ж now fix correctly: “yj;” → “нож” (was “но;”, a lost letter), “[kt,” → “хлеб”.",
                "Words with a trailing digit get fixed: “ghbdtn2” → “привет2”. Short technical tokens (gj1, h2o) are left alone.",
            ]),

        new Release("0.2.10",
            Ru:
            [
                "Чиним слова со скобкой/кавычкой/тире перед ними: «(tckb» теперь превращается в «(если», а раньше упрямо оставалось как есть.",
            ],
            En:
            [
                "Words with a bracket/quote/dash stuck to them now get fixed: “(tckb” turns into “(если” — before, any character in front of a word broke detection entirely.",
            ]),

        new Release("0.2.9",
            Ru:
            [
                "Главное: авто-переключение стало НАДЁЖНЫМ при быстром сплошном наборе. Раньше при печати без пауз часть слов чинилась, часть нет, а иногда первые буквы оставались в старой раскладке («gпривет»). Причина — приложение путало собственные нажатия с твоими по таймеру; теперь оно метит свой ввод и не теряет ни одной твоей буквы.",
                "Enter теперь тоже чинит слово — «ghbdtn» + Enter в чате превратится в «привет» перед отправкой.",
            ],
            En:
            [
                "Big one: automatic switching is now RELIABLE when you type fast and continuously. Before, some words got fixed and some didn't, and sometimes the first letters stayed in the wrong layout (“gпривет”). The cause: the app told its own keystrokes from yours by timing; now it tags its own input and never drops a letter of yours.",
                "Enter now fixes the word too — “ghbdtn” + Enter in a chat becomes “привет” before it sends.",
            ]),

        new Release("0.2.0",
            Ru:
            [
                "Обучение на отмене: откати переключение и верни слово как было три раза — Тыры-пыры запомнит и больше это слово не тронет. Выученные видны и правятся в «Исключениях».",
                "Групповое переключение: одним хоткеем чинится вся набранная фраза, а не одно слово.",
            ],
            En:
            [
                "Learning from undo: undo a switch and restore the word as you typed it three times — Тыры-пыры remembers and stops touching that word. Learned words are visible and editable under Exceptions.",
                "Group switching: one hotkey fixes the whole typed phrase, not just one word.",
            ]),

        new Release("0.1.0",
            Ru:
            [
                "Первая версия: авто-переключение раскладки по словарю, триграммам и контексту фразы — без единого касания буфера обмена.",
            ],
            En:
            [
                "First release: automatic layout switching by dictionary, trigrams and phrase context — without ever touching the clipboard.",
            ]),
    ];

    /// <summary>Один выпуск: номер версии и человеческое описание списком.</summary>
    public sealed record Release(string Version, string[] Ru, string[] En);
}
