/*
 * Builds each scene from code when the scene system asks for it. Every Build method creates root
 * objects inactive through Make, wires components to each other and to the cabinet's shared
 * channel assets through Set, and finishes with ActivateRoots. The game builders serve two
 * callers: BuildGameScene gives them no parent, so the game becomes its own root, while
 * BuildPanels nests all four under one layout object. The carousel reports its chosen entry back
 * into selectedEntry, which the screen text uses. Set and Clips fill members by reflection,
 * including private ones the components keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets;
using Assets.Core;
using Assets.Core.Assets.Core.Scripts.Utilities;
using Assets.HorseGame;
using Assets.SKricket;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scenes, built in code as they would be laid out: objects made inactive, serialized
    /// fields set, then the roots activated in order. Art is blank placeholders.
    /// </summary>
    public partial class Cabinet
    {
        /// <summary>
        /// Made once by MakeEntries and shared with every carousel that is built, so Screen can
        /// compare entries against selectedEntry by reference.
        /// </summary>
        private readonly List<CarouselEntry> entries;
        /// <summary>
        /// Holds the inactive roots made since the last ActivateRoots; a Build method that skipped
        /// ActivateRoots would leave its objects switched off.
        /// </summary>
        private readonly List<GameObject> roots = new List<GameObject>();
        private CarouselEntry selectedEntry;

        private List<CarouselEntry> MakeEntries()
        {
            // MaxPlayers here matches the player objects built below: 7 for Nine Ball, 8 for HORSE
            // and 4 for Skricket, while Classic builds a single player.
            return new List<CarouselEntry>
            {
                Entry("Classic", "Scenes/Classic", 1, 1, "Classic Skee-Ball: roll 9 balls for the highest score."),
                Entry("Nine Ball", "Scenes/NineBall", 1, 7, "9 Ball Challenge: 3 rounds of 3 balls for each player."),
                Entry("HORSE", "Scenes/Horse", 2, 8, "HORSE: hit the target or get a letter."),
                Entry("Skricket", "Scenes/Skricket", 2, 4, "Skricket: close every ring with the highest score."),
            };
        }

        private static CarouselEntry Entry(string name, string scene, int minPlayers, int maxPlayers, string description)
        {
            var entry = ScriptableObject.CreateInstance<CarouselEntry>();
            entry.name = name;
            Set(entry, "Icon", Placeholder(name + " icon"));
            Set(entry, "Background", Placeholder(name + " background"));
            // Uses the same names the constructor registers with the scene manager, so each
            // entry's scene name has a registered builder.
            Set(entry, "LevelNameToLoad", scene);
            Set(entry, "MinPlayers", minPlayers);
            Set(entry, "MaxPlayers", maxPlayers);
            Set(entry, "GameDescription", description);
            return entry;
        }

        private void BuildMenu()
        {
            BuildCommon();
            var chooserObject = Make("Game Chooser");
            var (canvas, carousel, playerSelection, background) = BuildMenuUI(chooserObject);
            var chooser = chooserObject.AddComponent<GameChooser2>();
            Set(chooser, "carousel", AddCarousel(carousel));
            Set(chooser, "playerSelection", playerSelection);
            Set(chooser, "backgroundImage", background);
            Set(chooser, "mainCanvas", canvas);
            // The menu's components get the cabinet's own channel instances, so events raised by
            // Input reach them.
            Set(chooser, "buttonSensorEventChannel", buttons);
            Set(chooser, "operatorModeEventChannel", operatorMode);
            ActivateRoots();
        }

        /// <summary>
        /// The older menu: the four games as panels in the same scene as the chooser.
        /// </summary>
        private void BuildPanels()
        {
            BuildCommon();
            var chooserObject = Make("Game Chooser");
            var (canvas, carousel, playerSelection, background) = BuildMenuUI(chooserObject);
            // Is a child of the chooser, so it is activated with the chooser's root rather than
            // being a root itself; the games built with this parent are never separate roots
            // either.
            var panels = Make("Game Panels", chooserObject, typeof(RectTransform), typeof(HorizontalLayoutGroup));
            // The games are built in this order, which is both their child order under the layout
            // group and their order in GamePanels.
            var games = new List<SkeeBallGame> { BuildClassic(panels), BuildNineBall(panels), BuildHorse(panels), BuildSkricket(panels) };
            var chooser = chooserObject.AddComponent<GameChooser>();
            Set(chooser, "GamePanels", games);
            Set(chooser, "easeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(chooser, "Carousel", AddCarousel(carousel));
            Set(chooser, "PlayerSelection", playerSelection);
            Set(chooser, "buttonSensorEventChannel", buttons);
            Set(chooser, "operatorModeEventChannel", operatorMode);
            Set(chooser, "horizontalLayoutGroup", panels.GetComponent<HorizontalLayoutGroup>());
            ActivateRoots();
        }

        private void BuildCommon()
        {
            Make("Main Camera", null, typeof(Camera));
            var background = Make("Background Sprite", null, typeof(SpriteRenderer));
            background.GetComponent<SpriteRenderer>().sprite = Placeholder("backdrop");
            background.AddComponent<FullScreen>();
            Make("End Game", null, typeof(EndGame));
            var transitions = Make("Scene Transition Manager");
            var fade = Make("Fade", transitions, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // Starts fully transparent, so the scene stays visible until a fade begins.
            fade.color = new Color(0f, 0f, 0f, 0f);
            Set(transitions.AddComponent<SceneTransitionManager>(), "fadeImage", fade);
        }

        /// <summary>
        /// The canvas with the background, the carousel's objects, player selection and credits.
        /// The Carousel2 itself is added by AddCarousel, after the chooser, so that the chooser
        /// hears its first IndexChanged.
        /// </summary>
        private (Canvas, GameObject, PlayerSelection, Image) BuildMenuUI(GameObject chooser)
        {
            // Sits under the chooser object, so turning this canvas off hides the background,
            // carousel, credits and player selection together; Screen also skips everything under
            // a disabled canvas.
            var canvas = Make("Main Canvas", chooser, typeof(RectTransform), typeof(Canvas));
            var background = Make("Background", canvas, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            var carousel = Make("Carousel", canvas, typeof(RectTransform), typeof(AudioSource));

            var credits = Make("Credits", canvas, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(AudioSource));
            var creditsComponent = credits.AddComponent<Credits>();
            creditsComponent.myText = credits.GetComponent<TextMeshProUGUI>();
            // this.credits is the credit channel; the local credits is the text object.
            Set(creditsComponent, "creditEventChannel", this.credits);

            var panel = Make("Player Selection", canvas, typeof(RectTransform));
            // Is switched off on its own, so it stays hidden even after its root is activated.
            panel.SetActive(false);
            var selection = panel.AddComponent<PlayerSelection>();
            selection.CreditsNeeded = Text("Credits Needed", panel);
            selection.NumberOfPlayers = Text("Number Of Players", panel);
            selection.MaxPlayers = Text("Max Players", panel);
            selection.GameDescription = Text("Game Description", panel);
            selection.GameIcon = Make("Game Icon", panel, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            selection.Credits = creditsComponent;
            selection.BlueButton = Button("Add Player", panel);
            selection.GreenButton = Button("Play", panel);
            Set(selection, "buttonSensorEventChannel", buttons);
            Set(selection, "creditEventChannel", this.credits);
            return (canvas.GetComponent<Canvas>(), carousel, selection, background);
        }

        private Carousel2 AddCarousel(GameObject carouselObject)
        {
            var content = Make("Content", carouselObject, typeof(RectTransform), typeof(HorizontalLayoutGroup));
            content.GetComponent<HorizontalLayoutGroup>().spacing = 20f;
            // The entry template sits under its own root, outside the carousel, at 200 by 200.
            var prefabs = Make("Prefabs");
            var prefab = Make("Carousel Entry", prefabs, typeof(RectTransform), typeof(Image));
            prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 200f);

            var carousel = carouselObject.AddComponent<Carousel2>();
            Set(carousel, "horizontalLayoutGroup", content.GetComponent<HorizontalLayoutGroup>());
            Set(carousel, "contentBoxHorizontal", content.GetComponent<RectTransform>());
            Set(carousel, "entries", entries);
            Set(carousel, "carouselEntryPrefab", prefab.GetComponent<Image>());
            Set(carousel, "easeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Keeps the latest chosen entry for Screen, which brackets it in the carousel line.
            carousel.IndexChanged += (sender, e) => selectedEntry = e.CarouselEntry;
            return carousel;
        }

        private void BuildOperator()
        {
            Make("Operator Menu", null, typeof(OperatorMenu));
            ActivateRoots();
        }

        /// <summary>
        /// A scene loaded by name builds its game with no parent, making it a root, and adds a
        /// GameSceneInitializer root beside it before activation.
        /// </summary>
        private void BuildGameScene(Func<GameObject, SkeeBallGame> buildGame)
        {
            buildGame(null);
            Make("Game Scene Initializer", null, typeof(GameSceneInitializer));
            ActivateRoots();
        }

        private SkeeBallGame BuildClassic(GameObject parent)
        {
            var root = GameRoot("Classic", parent);
            // Classic has one player, whose score display has three digits.
            var player = Make("Player", root).AddComponent<Assets.Classic.ClassicGamePlayer>();
            player.display = Number("Score", root, 3);
            var game = root.AddComponent<ClassicGame>();
            game.player = player;
            game.ballsRemaining = Digit("Balls Left", root);
            game.GameOverAnimation = BuildGameOver(root);
            Set(game, "ticketEventChannel", tickets);
            return Channels(game);
        }

        private SkeeBallGame BuildNineBall(GameObject parent)
        {
            var root = GameRoot("Nine Ball", parent);
            var players = new List<NineBallPlayer>();
            // Seven players, each with nine ball objects and a total, every one of them carrying a
            // three-digit display.
            for (int i = 1; i <= 7; i++)
            {
                var playerObject = Make($"Player {i}", root);
                // ToList runs the Select now, while i still holds this pass's number; a deferred
                // query would read i only after the loop had ended.
                var balls = Enumerable.Range(1, 9).Select(b => Ball($"P{i} ball {b}", playerObject)).ToList();
                var total = Ball($"P{i} total", playerObject);
                var player = playerObject.AddComponent<NineBallPlayer>();
                player.balls = balls;
                player.Total = total;
                player.ScaleFactor = 1.2f;
                players.Add(player);
            }
            var game = root.AddComponent<NineBallGame>();
            game.players = players;
            game.GameOverAnimation = BuildGameOver(root);
            return Channels(game);
        }

        private SkeeBallGame BuildHorse(GameObject parent)
        {
            var root = GameRoot("HORSE", parent);
            var players = new List<HorsePlayer>();
            for (int i = 1; i <= 8; i++)
            {
                var playerObject = Make($"Player {i}", root);
                // Makes one digit object per letter of "HORSE", in that order, so letters[0] to
                // letters[4] are H, O, R, S and E.
                var letters = "HORSE".Select(letter => Digit($"P{i} {letter}", playerObject)).ToArray();
                var player = playerObject.AddComponent<HorsePlayer>();
                (player.letterH, player.letterO, player.letterR, player.letterS, player.letterE) = (letters[0], letters[1], letters[2], letters[3], letters[4]);
                // Starts half transparent; Screen reads a HORSE player's turn from its scale
                // instead.
                player.playerSprite = SpriteObject($"P{i} sprite", playerObject, new Color(1f, 1f, 1f, 0.5f));
                players.Add(player);
            }
            var game = root.AddComponent<HorseGame>();
            game.players = players;
            // The three digits hold the target from hundreds to units, and Screen reads them left
            // to right.
            game.targetDigit1 = Digit("Target hundreds", root);
            game.targetDigit2 = Digit("Target tens", root);
            game.targetDigit3 = Digit("Target units", root);
            game.GameOverAnimation = BuildGameOver(root);
            Set(game, "ticketEventChannel", tickets);
            Set(game, "creditEventChannel", credits);
            Set(game, "releaseBallEventChannel", releaseBalls);
            return Channels(game);
        }

        private SkeeBallGame BuildSkricket(GameObject parent)
        {
            var root = GameRoot("Skricket", parent);
            // Named sprites whose names Screen prints for a ring's marker; every ring of every
            // player shares these four.
            var markers = new[] { "O", "/", "X", "closed" }.Select(Placeholder).ToArray();
            var players = new List<SkricketPlayer>();
            for (int i = 1; i <= 4; i++)
            {
                var playerObject = Make($"Player {i}", root);
                var digits = Enumerable.Range(0, 4).Select(d => Digit($"P{i} score {d}", playerObject)).ToArray();
                // Six rings in this order; rings[0] to rings[5] go to the 10 to 100 status fields,
                // and Screen labels them with the same list.
                var rings = new[] { 10, 20, 30, 40, 50, 100 }.Select(ring =>
                {
                    var status = Make($"P{i} ring {ring}", playerObject).AddComponent<SkricketRingStatus>();
                    status.hitMarker = SpriteObject($"P{i} ring {ring} marker", status.gameObject, Color.white);
                    (status.circleSprite, status.slashSprite, status.xSprite, status.closedSprite) = (markers[0], markers[1], markers[2], markers[3]);
                    return status;
                }).ToArray();
                var player = playerObject.AddComponent<SkricketPlayer>();
                player.scoreDigits = digits;
                (player.ring10Status, player.ring20Status, player.ring30Status, player.ring40Status, player.ring50Status, player.ring100Status) = (rings[0], rings[1], rings[2], rings[3], rings[4], rings[5]);
                // Built at half alpha; Screen marks this player's turn only when the alpha is
                // exactly 1.
                player.playerSprite = SpriteObject($"P{i} sprite", playerObject, new Color(1f, 1f, 1f, 0.5f));
                players.Add(player);
            }
            var game = root.AddComponent<SkricketGame>();
            game.players = players;
            game.timerText = Text("Timer", root);
            // Three ball indicators; Screen counts the ones left active as the balls this turn.
            game.ballIndicators = Enumerable.Range(1, 3).Select(b => Make($"Ball indicator {b}", root, typeof(SpriteRenderer))).ToArray();
            game.GameOverAnimation = BuildGameOver(root);
            return Channels(game);
        }

        private GameObject GameRoot(string name, GameObject parent)
        {
            // Each game root is 1920 by 1080 and carries its own sprite renderer and audio source.
            var root = Make(name, parent, typeof(RectTransform), typeof(SpriteRenderer), typeof(AudioSource));
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
            return root;
        }

        private T Channels<T>(T game) where T : SkeeBallGame
        {
            // Set searches the game's class and its base classes for these names, so the fields
            // may be declared on either.
            Set(game, "ballSensorEventChannel", balls);
            Set(game, "buttonSensorEventChannel", buttons);
            return Clips(game);
        }

        /// <summary>
        /// A blank placeholder clip, named after its field, in each of the owner's clip fields.
        /// </summary>
        private static T Clips<T>(T owner)
        {
            // typeof(T) is the static type of the caller's variable, not the runtime type, and
            // only public instance fields of exactly AudioClip type are filled; lists or arrays of
            // clips are left as they are.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(AudioClip)))
            {
                // Each clip is named after its field, so a printed Sound line names the field.
                field.SetValue(owner, new AudioClip { name = field.Name });
            }
            return owner;
        }

        private GameOver BuildGameOver(GameObject parent)
        {
            var gameOver = Clips(Make("Game Over", parent, typeof(AudioSource)).AddComponent<GameOver>());
            Set(gameOver, "gameOverSprite", SpriteObject("Game Over sprite", gameOver.gameObject, Color.white));
            Set(gameOver, "gameOverEaseCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            return gameOver;
        }

        private NineBall Ball(string name, GameObject parent)
        {
            var ball = Make(name, parent, typeof(SpriteRenderer)).AddComponent<NineBall>();
            ball.display = Number(name + " display", ball.gameObject, 3);
            return ball;
        }

        private Display Number(string name, GameObject parent, int digits)
        {
            var display = Make(name, parent).AddComponent<Display>();
            // Digits are named from 0 upward: asking for three gives digit 0, 1 and 2 under the
            // display.
            display.digitDisplays = Enumerable.Range(0, digits).Select(d => Digit($"{name} digit {d}", display.gameObject)).ToList();
            return display;
        }

        private SevenSegmentNumber Digit(string name, GameObject parent)
        {
            var digitObject = Make(name, parent, typeof(AudioSource));
            // Seven segments, all black and named segment 0 to 6; Screen treats a segment as lit
            // by comparing its colour with the digit's onColor.
            var segments = Enumerable.Range(0, 7).Select(s => SpriteObject($"segment {s}", digitObject, Color.black)).ToList();
            var digit = digitObject.AddComponent<SevenSegmentNumber>();
            digit.segments = segments;
            return digit;
        }

        private SpriteRenderer SpriteObject(string name, GameObject parent, Color color)
        {
            var sprite = Make(name, parent, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            sprite.sprite = Placeholder(name);
            sprite.color = color;
            return sprite;
        }

        private TextMeshProUGUI Text(string name, GameObject parent)
        {
            return Make(name, parent, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        }

        private RectTransform Button(string label, GameObject parent)
        {
            var button = Make(label + " Button", parent, typeof(RectTransform), typeof(Image));
            // The label is a text child of the button, so it appears in Screen as plain text.
            Text(label, button).text = label;
            return button.GetComponent<RectTransform>();
        }

        private static Sprite Placeholder(string name) => new Sprite(name, new Vector2(1f, 1f));

        /// <summary>
        /// A new object under parent, or a new inactive root that ActivateRoots turns on.
        /// </summary>
        private GameObject Make(string name, GameObject parent = null, params Type[] components)
        {
            var gameObject = new GameObject(name);
            if (parent == null)
            {
                // Components added to an inactive object are not awakened until it becomes active,
                // so the Set calls that follow are already in place before they first run.
                gameObject.SetActive(false);
                roots.Add(gameObject);
            }
            else
            {
                // A child follows its parent's active state, so it needs no entry in roots.
                gameObject.transform.SetParent(parent.transform);
            }
            foreach (Type component in components)
            {
                gameObject.AddComponent(component);
            }
            return gameObject;
        }

        private void ActivateRoots()
        {
            // Roots switch on in the order they were created; in BuildMenu and BuildPanels this
            // puts BuildCommon's camera, backdrop and transition manager before the scene's own
            // roots.
            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
            // Cleared so that the next scene's build starts with an empty list.
            roots.Clear();
        }

        /// <summary>
        /// Sets a serialized field or property, as the scene loader does.
        /// </summary>
        public static void Set(object target, string member, object value)
        {
            // GetField with DeclaredOnly looks at one class at a time, and a base class's private
            // members are not visible from a subclass, so each base type is searched in turn.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = type.GetField(member, flags);
                PropertyInfo property = type.GetProperty(member, flags);
                // The nearest class that declares the name wins, and within one class a field is
                // chosen over a property.
                if (field != null) { field.SetValue(target, value); return; }
                if (property != null) { property.SetValue(target, value); return; }
            }
            // Reached when no class in the chain has the name, so a misspelt member fails at build
            // time instead of staying unset.
            throw new MissingMemberException(target.GetType().Name, member);
        }
    }
}
