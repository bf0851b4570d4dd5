/*
 * Builds the game scene by reflection when the engine loads it. Load registers Build as the scene
 * factory. Build resets the Prefabs holder and the panels map, creates Root, Sounds and every
 * top-level panel, and only then wires their fields. Fill walks each component's empty writable
 * fields and, for each one, reuses an ancestor from the owners list, reuses a registered panel, or
 * calls Child or Prefab; those create objects and recurse back into Fill. After wiring, Build sets
 * the values reflection cannot infer, hooks onChange callbacks, reparents a few objects and hides
 * masks, boards and showable panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds the game's one scene as Unity would load it: Root, Sounds and GroupController with every
/// panel, board and widget their public fields name, created and wired by reflection. A field whose
/// type an ancestor has points at the nearest such ancestor; one whose type is a top-level panel
/// points at that panel; anything else gets a new child named after the field. Prefabs hang, active,
/// under an inactive holder so that only their clones run. The few values the code cannot infer are
/// in the tables below.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The name passed to LoadScene; the factory ignores the name it receives and builds this same
    /// scene.
    /// </summary>
    public const string NAME = "Main";

    /// <summary>
    /// Only components from this assembly are filled, and Child and Prefab look up component types
    /// by name in it.
    /// </summary>
    static readonly Assembly game = typeof(GroupController).Assembly;

    // Scene-only panels that no field names, with the top-level object they sit under.
    static readonly (Type type, string parent)[] extraPanels =
    {
        (typeof(PanelCreateMatchOffline), "MainContentGroup"),
        (typeof(PanelAddContact), "MainContentGroup"),
    };

    // Objects that sit inside another one.
    static readonly Dictionary<string, string> parents = new Dictionary<string, string>
    {
        { "MiniProfile", "MainContentGroup" },
        { "PanelContactsList", "MainContentGroup" },
        { "SimpleLoginGroup/NicknameTf", "SimpleLoginGroup/NicknameGroup" },
        { "SimpleLoginGroup/RefererTf", "SimpleLoginGroup/NicknameGroup" },
        { "PanelDebug/LbContent", "PanelDebug/ScrollView" },
    };

    // Components a designer put beside the widget a field names.
    static readonly Dictionary<string, Type[]> extraComponents = new Dictionary<string, Type[]>
    {
        { "GroupController.LanguageLoginSelector", new[] { typeof(LanguagePopUpList) } },
        { "PanelCreateMatch.GamesList", new[] { typeof(GamesPopUpList) } },
        { "PanelCreateMatchOffline.GamesList", new[] { typeof(GamesPopUpList) } },
        { "PanelMiniProfile.Avatar", new[] { typeof(UIButton) } },
        { "PanelProfile.PlLanguage", new[] { typeof(LanguagePopUpList) } },
        { "ChatItem.Avatar", new[] { typeof(ChatItemAvatarClick) } },
        { "ChatItem.AvatarCreator", new[] { typeof(ChatItemAvatarClick) } },
        { "ChatItem.AvatarPlayer1", new[] { typeof(ChatItemAvatarClick) } },
        { "ChatItem.AvatarPlayer2", new[] { typeof(ChatItemAvatarClick) } },
        { "PanelProfile.Avatar", new[] { typeof(ProfileAvatarClick) } },
        { "PanelChatProfile.Avatar", new[] { typeof(AvatarClick) } },
        { "CaroBoard.ActivePieces", new[] { typeof(BoardClick) } },
    };

    // Array lengths; arrays not listed are empty.
    static readonly Dictionary<string, int> arrayLengths = new Dictionary<string, int>
    {
        { "SukoduBoard.Items", 81 },
        { "DailyMissionPanel.Items", Enum.GetValues(typeof(DailyMission)).Length },
        { "PanelTournament.TopPlayers", 3 },
        { "CaroBoard.WinMarks", 9 },
        { "PanelHelpContact.Helps", 3 },
    };

    // Sprites a designer picked for markers that the code only shows or hides; they start hidden.
    static readonly Dictionary<string, string> spriteNames = new Dictionary<string, string>
    {
        { "ContactItem.NewSprite", "new" },
        { "ChatItem.NewSprite", "new" },
        { "PanelChat.NewMessageIndicator", "new" },
        { "PanelMiniProfile.DailyMissionNotify", "new" },
        { "PlayerStatus.Disconnected", "disconnected" },
    };

    /// <summary>
    /// Inactive holder for prefab objects; Fill checks whether a component sits under it to leave
    /// panel references and cloned-item fields unset.
    /// </summary>
    static Transform prefabs;
    /// <summary>
    /// Non-widget top-level components keyed by exact type; a field of a type found here points at
    /// that one object rather than getting a new child.
    /// </summary>
    static Dictionary<Type, Component> panels;

    /// <summary>
    /// Registers the scene with the engine stand-in and loads it.
    /// </summary>
    public static void Load()
    {
        // Build runs inside LoadScene through this factory, so the static prefabs and panels
        // fields are reset there on every load.
        SceneManager.SceneFactory = name => Build();
        SceneManager.LoadScene(NAME);
    }

    static void Build()
    {
        // The holder is deactivated before anything is added under it, so prefab objects are
        // active themselves but inactive in the hierarchy.
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        panels = new Dictionary<Type, Component>();

        // Root and Sounds get an empty owners list, so Make's owners are just the component itself
        // and no field resolves to an ancestor.
        Make(typeof(Root), "Root", null, new List<Component>());
        Make(typeof(Sounds), "Sounds", null, new List<Component>());

        // The top-level panels exist before anything is wired, so that every field can find them.
        var controller = (GroupController)new GameObject("GroupController").AddComponent(typeof(GroupController));
        var top = new List<(Component, FieldInfo)>();
        // Only Component-typed fields of the controller become top-level objects, each on its own
        // GameObject named after the field and parented to the controller.
        foreach (var f in Fields(typeof(GroupController)).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
        {
            var c = new GameObject(f.Name).AddComponent(f.FieldType);
            c.transform.SetParent(controller.transform, false);
            if (extraComponents.TryGetValue("GroupController." + f.Name, out var extras))
                foreach (var extra in extras) c.gameObject.AddComponent(extra);
            f.SetValue(controller, c);
            // TryAdd keeps the first field of a given type; a second field of that type still gets
            // its own object, but other fields will point at the first.
            if (!IsWidget(f.FieldType)) panels.TryAdd(f.FieldType, c);
            top.Add((c, f));
        }
        // Dictionary.Add throws if a controller field already registered the same panel type.
        foreach (var (type, parent) in extraPanels)
        {
            var c = new GameObject(type.Name).AddComponent(type);
            c.transform.SetParent(Find(controller.transform, parent), false);
            panels.Add(type, c);
            top.Add((c, null));
        }
        // Filling waits until every panel is registered so cross-panel fields resolve; the chain
        // includes the controller, so a GroupController-typed field points at it.
        foreach (var (c, f) in top)
            Fill(c, Chain(c.transform));
        // The controller's component fields are already set and are skipped, so this fills only
        // what is still empty on it.
        Fill(controller, new List<Component> { controller });
        // Reparenting runs after filling, so Fill saw the original parents; Find resolves each
        // path segment anywhere below the previous match.
        foreach (var (child, parent) in parents)
            Find(controller.transform, child).SetParent(Find(controller.transform, parent), false);

        // Values a designer set in the inspector.
        controller.OfflineBoard.offlineMode = true;
        controller.GetComponentInChildren<PanelCreateMatchOffline>().OfflineBoard = controller.OfflineBoard;
        foreach (var board in new[] { controller.GeneralBoard, controller.OfflineBoard })
        {
            // Each board type must have public TopLeft and BottomRight Transform fields; the
            // corners are placed 700 units apart in each axis, centred on the origin.
            foreach (var corners in new Component[] { board.ChessBoard, board.CChessBoard, board.MChessBoard, board.CaroBoard })
            {
                var type = corners.GetType();
                ((Transform)type.GetField("TopLeft").GetValue(corners)).localPosition = new Vector3(-350, 350, 0);
                ((Transform)type.GetField("BottomRight").GetValue(corners)).localPosition = new Vector3(350, -350, 0);
            }
            board.BoardContainer.width = (int)GeneralBoard.DEFAULT_XO_BOARD_WIDTH;
            board.BoardContainer.height = (int)GeneralBoard.DEFAULT_BOARD_HEIGHT;
            var click = board.CaroBoard.ActivePieces.GetComponent<BoardClick>();
            click.Pointer.SetParent(board.CaroBoard.ActivePieces.transform, false);
        }
        var missions = controller.MissionPanel;
        // Items has one slot per DailyMission value (from arrayLengths), so index and enum match:
        // Items[1] gets PurchaseGold.
        for (int i = 0; i < missions.Items.Length; i++)
        {
            missions.Items[i].MissionId = (DailyMission)i;
        }
        // These are the same objects as their slots in Items, not separate ones.
        missions.PurchaseTask = missions.Items[(int)DailyMission.PurchaseGold];
        missions.AdsTask = missions.Items[(int)DailyMission.ViewAds];
        var create = controller.PanelCreatMatch;
        create.CaroSpecifics = new[] { create.NoBlockCb.gameObject, create.Extact5Cb.gameObject };
        create.MChessSpecifics = new[] { create.HidePieceCb.gameObject };
        // PlayerStatus components under the Prefabs holder are included so clones made later carry
        // the same icon array; the order is Ready, Check, Disconnected, Thinking.
        foreach (var status in controller.GetComponentsInChildren<PlayerStatus>().Concat(prefabs.GetComponentsInChildren<PlayerStatus>()))
        {
            status.StatusSprites = new[] { status.Ready, status.Check, status.Disconnected, status.Thinking };
        }
        foreach (var promote in controller.GetComponentsInChildren<DialogPromotePiece>())
        {
            promote.Queen.Type = CuckooEngine.PromoteChoice.Queen;
            promote.Rook.Type = CuckooEngine.PromoteChoice.Rook;
            promote.Bishop.Type = CuckooEngine.PromoteChoice.Bishop;
            promote.Knight.Type = CuckooEngine.PromoteChoice.Knight;
        }
        Hook(create.GamesList, create.OnGameChange);
        Hook(create.BetSlider, create.OnBetChange);
        Hook(create.TimeSlider, create.OnTimeChange);
        Hook(create.TotalTimeSlider, create.OnTotalTimeChange);
        Hook(controller.LanguageLoginSelector, controller.OnLanguageChange);
        var offline = controller.GetComponentInChildren<PanelCreateMatchOffline>();
        Hook(offline.GamesList, offline.OnGameChange);
        offline.SinglePlayGames = new[] { offline.ModeList.gameObject };
        Hook(controller.Setting.SoundToggle, controller.Setting.OnSoundSettingChange);
        var profile = controller.MainProfile;
        foreach (var field in new Component[] { profile.TfNickname, profile.TfEmail, profile.TfStatus, profile.PlNationality, profile.PlLanguage, profile.PlGender, profile.MaleToggle, profile.FemaleToggle, profile.BlockChat })
            Hook(field, profile.OnInfoChange);
        controller.LoginGroup.IsLoginPanel = true;
        // One popup item per Gender value, with the name as text and the enum value as data.
        foreach (Gender gender in Enum.GetValues(typeof(Gender)))
            profile.PlGender.AddItem(gender.ToString(), gender);

        // Panels that open on demand, and masks, start hidden, as they are in the scene.
        foreach (var c in controller.GetComponentsInChildren<Transform>())
        {
            // Runs after all wiring so earlier steps touched active objects; it matches names
            // ending in Mask, boards, and any object with a MonoBehaviour exposing a public method
            // named Show.
            if (c.gameObject.name.EndsWith("Mask") || c.gameObject.GetComponents<MonoBehaviour>().Any(m => m is GeneralBoard || m is SukoduBoard || m.GetType().GetMethods().Any(x => x.Name == "Show")))
                c.gameObject.SetActive(false);
        }
    }

    static void Hook(Component widget, EventDelegate.Callback callback)
    {
        // The widget type must have a public onChange field; if it is missing GetField returns
        // null and this line throws.
        var list = (List<EventDelegate>)widget.GetType().GetField("onChange").GetValue(widget);
        EventDelegate.Add(list, callback);
    }

    /// <summary>
    /// The caller's owners list is copied and extended with the new component as nearest owner, so
    /// the caller's list is not changed.
    /// </summary>
    static Component Make(Type type, string name, Transform parent, List<Component> owners)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var c = go.AddComponent(type);
        Fill(c, new List<Component>(owners) { c });
        return c;
    }

    /// <summary>
    /// Fills the public fields of a project component; owners are its ancestors, nearest last.
    /// </summary>
    static void Fill(Component c, List<Component> owners)
    {
        // Stops recursion at engine, library and widget types: only non-namespaced project
        // components are filled, so a UILabel's fields stay as created.
        if (c.GetType().Assembly != game || c.GetType().Namespace != null || IsWidget(c.GetType()))
            return;
        bool inPrefab = c.transform.IsChildOfOrSelf(prefabs);
        foreach (var f in Fields(c.GetType()))
        {
            // Fields already holding a reference or a non-empty array are kept, which lets Fill
            // run twice on one component without replacing anything; value-type fields fall
            // through both branches below unchanged.
            if (f.GetValue(c) != null && !f.FieldType.IsValueType && !(f.GetValue(c) is Array a && a.Length == 0))
                continue;
            // Keyed by the declaring type, so an inherited field uses its base class's table
            // entries.
            string key = f.DeclaringType.Name + "." + f.Name;
            // Array fields get the length listed for their key, otherwise 0; elements are children
            // named field plus index, e.g. Items0 to Items80 for SukoduBoard.Items.
            if (f.FieldType.IsArray && typeof(Component).IsAssignableFrom(f.FieldType.GetElementType()) || f.FieldType == typeof(GameObject[]))
            {
                var element = f.FieldType.GetElementType();
                arrayLengths.TryGetValue(key, out int n);
                var array = Array.CreateInstance(element, n);
                for (int i = 0; i < n; i++)
                    array.SetValue(Child(element, f.Name + i, c, owners, key), i);
                f.SetValue(c, array);
            }
            else if (typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(GameObject))
            {
                // Owners run from root to nearest, so LastOrDefault picks the nearest ancestor of
                // the field's type; the component itself is excluded so a field of its own type
                // does not point back at it.
                var owner = owners.LastOrDefault(o => f.FieldType.IsInstanceOfType(o) && o != c);
                if (owner != null)
                    f.SetValue(c, owner);
                else if (panels.TryGetValue(f.FieldType, out var panel))
                    f.SetValue(c, inPrefab ? null : panel);
                else if (inPrefab && Fields(f.FieldType).Any(x => x.Name.EndsWith("Prefab")))
                    continue; // the panel that clones this item sets it

                else if (f.Name.EndsWith("Prefab"))
                    f.SetValue(c, Prefab(f.Name, c.GetType()));
                else
                    f.SetValue(c, Child(f.FieldType, f.Name, c, owners, key));
            }
        }
    }

    /// <summary>
    /// For a GameObject field, a MonoBehaviour whose type name equals the field name is attached if
    /// the assembly has one; otherwise the object stays bare. Every component on the new object,
    /// extras included, is then filled, and the object or component is returned to match the field
    /// type.
    /// </summary>
    static object Child(Type type, string name, Component owner, List<Component> owners, string key)
    {
        var go = new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        Component c = null;
        if (type == typeof(GameObject))
        {
            var same = game.GetType(name);
            if (same != null && typeof(MonoBehaviour).IsAssignableFrom(same)) c = go.AddComponent(same);
        }
        else
        {
            c = go.AddComponent(type);
            if (spriteNames.TryGetValue(key, out var sprite))
            {
                ((UISprite)c).spriteName = sprite;
                // Markers start hidden; the cast requires every spriteNames entry to name a
                // UISprite field.
                go.SetActive(false);
            }
        }
        if (extraComponents.TryGetValue(key, out var extras))
            foreach (var extra in extras) go.AddComponent(extra);
        foreach (var component in go.GetComponents<Component>())
            Fill(component, new List<Component>(owners) { component });
        return type == typeof(GameObject) ? go : (object)c;
    }

    /// <summary>
    /// A prefab's item component: ChatItemPrefab holds a ChatItem, AvatarPrefab an AvatarItem, and a
    /// board's PiecePrefab the board's own piece (ChessBoard: ChessPiece).
    /// </summary>
    static GameObject Prefab(string field, Type owner)
    {
        // ChatItemPrefab gives ChatItem; PiecesPrefab trims to Piece, so for ChessBoard (prefix
        // Chess) the candidates are Piece, PieceItem, ChessPiece. First throws if none is a
        // MonoBehaviour.
        string name = field.Substring(0, field.Length - "Prefab".Length).TrimEnd('s');
        string prefix = owner.Name.Replace("Board", "");
        var type = new[] { name, name + "Item", prefix + name }.Select(n => game.GetType(n))
            .First(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t));
        // Each prefab field builds its own object with no owners, so its fields find no ancestors.
        return Make(type, field, prefabs, new List<Component>()).gameObject;
    }

    /// <summary>
    /// NGUI's widgets: the scene fills only the project's own components.
    /// </summary>
    static bool IsWidget(Type t) => (t.Name.StartsWith("UI") || t.Name.StartsWith("Tween")) && t != typeof(UIEquipmentSlot);

    /// <summary>
    /// Public instance fields, inherited ones included; readonly fields are left out.
    /// </summary>
    static IEnumerable<FieldInfo> Fields(Type t) =>
        t.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly);

    static List<Component> Chain(Transform t)
    {
        var chain = new List<Component>();
        for (var p = t; p != null; p = p.parent)
            chain.InsertRange(0, p.gameObject.GetComponents<Component>().Where(x => !(x is Transform)));
        return chain;
    }

    /// <summary>
    /// A missing last segment returns null; a missing middle segment makes the recursive call throw
    /// on a null root.
    /// </summary>
    static Transform Find(Transform root, string path)
    {
        int slash = path.IndexOf('/');
        string name = slash < 0 ? path : path.Substring(0, slash);
        var found = FindName(root, name);
        return slash < 0 ? found : Find(found, path.Substring(slash + 1));
    }

    /// <summary>
    /// Depth-first with the root checked first; the first match wins when names repeat.
    /// </summary>
    static Transform FindName(Transform root, string name)
    {
        if (root.gameObject.name == name) return root;
        for (int i = 0; i < root.childCount; i++)
        {
            var found = FindName(root.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    static bool IsChildOfOrSelf(this Transform t, Transform root)
    {
        for (; t != null; t = t.parent)
            if (t == root) return true;
        return false;
    }
}
