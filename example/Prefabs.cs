// The prefabs and assets the game loads with Resources.Load, and the builders shared by prefabs and scenes
// (hexagons, characters, bombs). Art is left out: each object carries only what the scripts read.
using System.Collections.Generic;
using Common;
using GOE;
using GOE.Sfx;
using Playground.Hexagons;
using Touches;
using Units;
using Units.Characters;
using Units.Collectables;
using UnityEngine;

namespace Example
{
    public static class Prefabs
    {
        /// <summary>
        /// Each index is a player id: characters, the flying bomb's material list and every
        /// PlayerMaterials set read their colour from here. There are four entries, so ids 0 to 3
        /// are the valid range.
        /// </summary>
        public static readonly Color[] PlayerColors = { new Color(0.2f, 0.4f, 1f, 1f), new Color(1f, 0.25f, 0.2f, 1f), new Color(0.2f, 0.8f, 0.3f, 1f), new Color(1f, 0.85f, 0.1f, 1f) };
        /// <summary>
        /// The LevelsList field and each green level's BgColor use this one value, so the list
        /// default and every green level show the same background.
        /// </summary>
        public static readonly Color GreenIslandBg = new Color(0.45f, 0.75f, 0.95f, 1f);

        /// <summary>
        /// Each name is both the resource name under Prefabs/Powerups and the key for the switch in
        /// MakePowerup. A name that matches no case there is built as a Teleport powerup.
        /// </summary>
        public static readonly string[] PowerupNames = { "Shield", "FreezeEnemy", "DockEnemy", "ShuffleEnemies", "RotateArrows", "Teleport" };

        // The characters and weapons of the customization screen (the first of each is the game's default).
        public static readonly string[] CharacterNames = { "Knight", "Dracula" };
        /// <summary>
        /// Register builds a character prefab per name and player. MakeWeapons builds a weapon, a
        /// trail and a material set per weapon name, plus a material set per character name.
        /// </summary>
        public static readonly string[] WeaponNames = { "Sword", "Axe_0" };

        /// <summary>
        /// Each name becomes one prefab at Prefabs/GOEffects/Sfx/GOE_SFX_&lt;name&gt;, for example
        /// Prefabs/GOEffects/Sfx/GOE_SFX_Attack. The clip inside it carries the same name.
        /// </summary>
        private static readonly string[] SoundNames =
        {
            "Attack", "Button_Click", "Castle_Explosion", "Character_JumpEnd", "Character_JumpStart", "Character_MoveEnd",
            "Character_MoveEndWithBomb", "Character_MoveEndWithRotation", "Character_MoveEndWithRotationAndBomb", "Character_MoveStart",
            "Character_MoveTakeBombEnd", "Character_NoNo", "Character_Select_0", "Character_Select_1", "Character_Select_2", "Clouds",
            "Collect_Charge", "Collect_Powerup_DockEnemy", "Collect_Powerup_FreezeEnemy", "Collect_Powerup_RotateArrows",
            "Collect_Powerup_Shield", "Collect_Powerup_ShuffleEnemies", "Collect_Powerup_Teleport", "Doors_Open", "Doors_Slam",
            "FreezeEdgeReached", "HexArrows_MoveDown_Start", "HexArrows_MoveUp_Start", "HexPortal", "Mortar_Charge", "Mortar_Shot",
            "NextPlayer_AnimationGoingIn", "Powerup_Respawn", "Result_CoinsDrop", "Result_Fanfare", "Result_Lose", "Result_Throw",
            "Rocket_Explosion", "Rocket_Flying", "Rocket_Launch", "Shield_Defense", "Shield_Slam", "Spring_Use", "Starter_OpenLid",
            "Starter_ParticlesHit", "Starter_ParticlesStart", "Starter_Tick_0", "Starter_Tick_1", "Starter_VoteWin", "Thor_Hammer_Slash",
            "Time_Out", "Time_WarningBeep", "Twister_Loop"
        };

        /// <summary>
        /// Each name becomes a prefab at Prefabs/Particles/&lt;name&gt;. Its only content is a
        /// child named "Particles".
        /// </summary>
        private static readonly string[] ParticleNames =
        {
            "ArrowDust", "BridgeDust", "CastleHitParticles", "ThorHammerDustParticles", "PowerupCollectParticle", "DeadCharacterParticles",
            "BornCharacterParticles"
        };

        /// <summary>
        /// Keeps the NORMAL hexagon prefab that Register builds, so other code can reach it without
        /// a resource lookup. It stays null until Register has run.
        /// </summary>
        public static GameObject NormalHexagon;

        /// <summary>
        /// Builds every prefab and asset and registers each one under the path it is loaded from.
        /// Hexagons, characters, bombs, powerups, weapons, effects, sounds, particles, level data
        /// and models are built in that order. Each builder is called with a null parent, so each
        /// result is a root prefab rather than a child in a scene.
        /// </summary>
        public static void Register()
        {
            // DOCK is in this list, but MakeHexagon has no DOCK case, so its prefab is built by
            // the same default branch as NORMAL.
            foreach (Hexagon.HexagonType type in new[] { Hexagon.HexagonType.NORMAL, Hexagon.HexagonType.ARROWS, Hexagon.HexagonType.DETONATOR,
                Hexagon.HexagonType.BARRIER, Hexagon.HexagonType.DOCK, Hexagon.HexagonType.PORTAL })
            {
                // Register passes no spawn point and player id -1 for every tile. Scenes that call
                // MakeHexagon themselves can pass other values.
                GameObject hex = MakeHexagon(type, null, "Hex" + type, false, -1);
                Resource("Prefabs/Playground/Hexagons/Hex" + type, hex);
                if (type == Hexagon.HexagonType.NORMAL)
                {
                    NormalHexagon = hex;
                }
            }
            // Only players 0 and 1 get character and bomb prefabs, although PlayerColors holds
            // four colours. For "Knight" and player 1 the path is
            // Prefabs/Units/Characters/Knight/Knight_1.
            for (int player = 0; player < 2; player++)
            {
                foreach (string name in CharacterNames)
                {
                    Resource("Prefabs/Units/Characters/" + name + "/" + name + "_" + player, MakeCharacter(name + "_" + player, player, null));
                }
                Resource("Prefabs/Units/Collectables/Bomb_" + player, MakeBomb(player, null));
            }
            // The flying bomb is a single prefab. It picks its colour at run time from the
            // per-player material list built in MakeFlyingBomb, so it is not built per player.
            Resource("Prefabs/Units/Collectables/FlyingBomb", MakeFlyingBomb());
            foreach (string name in PowerupNames)
            {
                Resource("Prefabs/Powerups/" + name, MakePowerup(name));
            }
            // MakeWeapons and MakeEffects register their own resources, so nothing is passed back
            // to this method.
            MakeWeapons();
            MakeEffects();
            foreach (string name in SoundNames)
            {
                Resource("Prefabs/GOEffects/Sfx/GOE_SFX_" + name, MakeSound(name));
            }
            foreach (string name in ParticleNames)
            {
                GameObject go = Root(name);
                // The particle system goes on a child named "Particles", not on the root that is
                // registered.
                World.Particles("Particles", go);
                Resource("Prefabs/Particles/" + name, go);
            }
            Resource("Prefabs/Common/StarterParticlesCamera", Root("StarterParticlesCamera"));
            // The same LevelsList that scenes build on their own objects is built here on a root
            // and registered as Prefabs/Common/LevelsInfo.
            GameObject levelsInfo = Root("LevelsInfo");
            MakeLevelsList(levelsInfo);
            Resource("Prefabs/Common/LevelsInfo", levelsInfo);
            // One LevelInfo prefab is built for every level from 1 up to and including
            // TutorialLevel, matching the range of MakeLevelsList. Each gets the LevelInfo
            // animator controller.
            for (int level = 1; level <= World.TutorialLevel; level++)
            {
                GameObject info = Root("LevelInfo_" + level);
                World.Animate(info, Animations.LevelInfo);
                World.Add<Playground.LevelInfo>(info);
                Resource("Prefabs/Playground/LevelInfo/LevelInfo_" + level, info);
            }
            foreach (string name in CharacterNames)
            {
                // Models are registered under Models/, apart from the prefabs. For "Dracula" the
                // path is Models/Characters/Dracula/Dracula.
                Resource("Models/Characters/" + name + "/" + name, MakeModel(name, null));
            }
            Resource("Prefabs/Units/Purse", Root("Purse"));
        }

        /// <summary>
        /// Every registration in this class goes through this wrapper, so the path given here is
        /// the key the asset is found by later.
        /// </summary>
        private static void Resource(string path, Object asset)
        {
            EngineHost.RegisterResource(path, asset);
        }

        private static GameObject Root(string name)
        {
            return EngineHost.CreatePrefab(name);
        }

        /// <summary>
        /// Lets one builder serve both uses. A null parent gives a new root prefab through
        /// EngineHost, as Register does. A non-null parent gives a child of that object, as a scene
        /// needs.
        /// </summary>
        private static GameObject Under(string name, GameObject parent)
        {
            return parent == null ? Root(name) : World.Obj(name, parent);
        }

        // ---- scene data shared by prefabs and scenes ----------------------------------------------------------

        public static void MakeLevelsList(GameObject go)
        {
            // Adds the list component with the three island background colours, then fills
            // InfoList with one entry per level. Scenes can call this on their own object, as
            // Register does on the LevelsInfo root.
            LevelsList list = World.Add<LevelsList>(go, "_greenIslandBgColor", GreenIslandBg, "_frozenLakeBgColor", new Color(0.8f, 0.9f, 1f, 1f),
                "_volcanoBgColor", new Color(0.3f, 0.1f, 0.1f, 1f));
            for (int level = 1; level <= World.TutorialLevel; level++)
            {
                // Levels 13 up to LevelsCount are frozen and the rest are green. Any level above
                // LevelsCount, including the tutorial when it lies there, is green whatever its
                // number.
                bool frozen = level > 12 && level <= World.LevelsCount;
                LevelsList.LevelInfo info = new LevelsList.LevelInfo();
                // The tutorial level is named "How to play". Other levels get the island name and
                // their number: level 5 is "Green Island 5", and level 13 is "Frozen Lake 13" when
                // it is frozen.
                info.Name = level == World.TutorialLevel ? "How to play" : (frozen ? "Frozen Lake " : "Green Island ") + level;
                info.LevelId = level;
                // Levels 7 up to LevelsCount are two-player and every other level is one-player.
                // With LevelsCount at 15, level 6 has one player, level 7 has two, and level 16
                // has one again.
                info.PlayersCount = level > 6 && level <= World.LevelsCount ? 2 : 1;
                info.IslandType = frozen ? Playground.PlayArea.IslandType.ICE : Playground.PlayArea.IslandType.GREEN;
                // Frozen levels carry a product id and a background that repeats the frozen-lake
                // colour of the list. Green levels are "FREE" and use GreenIslandBg.
                info.PlaygroundProductId = frozen ? "Playground_FrozenLake_2" : "FREE";
                info.BgColor = frozen ? new Color(0.8f, 0.9f, 1f, 1f) : GreenIslandBg;
                list.InfoList.Add(info);
            }
        }

        // ---- hexagons -----------------------------------------------------------------------------------------

        private static readonly Vector3[] NeighborDirections =
        {
            new Vector3(1f, 0f, 0f), new Vector3(0.5f, 0f, 0.866f), new Vector3(-0.5f, 0f, 0.866f),
            new Vector3(-1f, 0f, 0f), new Vector3(-0.5f, 0f, -0.866f), new Vector3(0.5f, 0f, -0.866f)
        };

        /// <summary>
        /// Builds one tile: a flattened visual, six neighbour locators, a collider, then the
        /// hexagon and selectable components that belong to its type. It ends by linking the two
        /// components to each other and giving the hexagon its definition. Each switch branch has
        /// to assign both hexagon and selectable, because the shared steps after the switch use
        /// both.
        /// </summary>
        public static GameObject MakeHexagon(Hexagon.HexagonType type, GameObject parent, string name, bool spawnPoint, int playerId)
        {
            GameObject go = Under(name, parent);
            GameObject visual = World.Obj("Visual", go);
            // Scaling y by 0.2 flattens the visual into a thin tile. The locators and the collider
            // sit on the unscaled root, so they are not flattened.
            visual.transform.localScale = new Vector3(1f, 0.2f, 1f);
            World.Mesh(visual, World.Mat("Hex" + type, Color.white));
            List<Transform> locators = new List<Transform>();
            // The six locators sit at distance 1 from the centre, 60 degrees apart, starting on +x
            // and turning toward +z. The value 0.866 is sin 60°, so "Neighbor_1" sits at (0.5, 0,
            // 0.866).
            for (int i = 0; i < NeighborDirections.Length; i++)
            {
                locators.Add(World.Obj("Neighbor_" + i, go, NeighborDirections[i]).transform);
            }
            SphereCollider collider = World.Add<SphereCollider>(go);
            // A radius of 0.45 keeps the colliders of neighbouring tiles apart. Their centres are
            // 1 apart and two radii add up to 0.9, so a touch on one tile cannot hit the next.
            collider.radius = 0.45f;

            Hexagon hexagon;
            Touches.Selectable selectable;
            switch (type)
            {
                case Hexagon.HexagonType.ARROWS:
                    hexagon = MakeArrows(go);
                    // A tap lifts the tile and the next tap lowers it.
                    selectable = World.Add<HexArrowsSelectable>(go, "_selectionMode", valdetix.TouchManager.Selectable.SelectionMode.TOUCH_BEGAN_REACTION);
                    break;
                case Hexagon.HexagonType.DETONATOR:
                    hexagon = MakeDetonator(go);
                    selectable = World.Add<HexDetonatorSelectable>(go);
                    break;
                case Hexagon.HexagonType.PORTAL:
                    // A portal's rotating effect and its two particle children are created inline.
                    // The portal uses the plain HexagonSelectable rather than a selectable of its
                    // own type.
                    hexagon = World.Add<HexPortal>(go, "_rotatingEffect", World.Obj("RotatingEffect", go),
                        "_defaultDarticles", World.Particles("DefaultParticles", go), "_onSelectedParticles", World.Particles("SelectedParticles", go));
                    selectable = World.Add<HexagonSelectable>(go);
                    break;
                case Hexagon.HexagonType.BARRIER:
                    hexagon = World.Add<HexBarrier>(go);
                    selectable = World.Add<HexagonSelectable>(go);
                    break;
                // NORMAL and DOCK, and any other type without a case, land here.
                default:
                    GameObject travers = World.Obj("ArrowedTravers", go);
                    // One ArrowedTravers child is made per island name, all under the shared
                    // "ArrowedTravers" container that HexNormal receives.
                    foreach (string island in new[] { "GREEN", "ICE", "VOLCANO" })
                    {
                        World.Add<ArrowedTravers>(World.Obj("Travers_" + island, travers));
                    }
                    GameObject neighbor = World.Obj("ArrowedNeighbor", go);
                    World.Add<ArrowedNeighbor>(neighbor);
                    hexagon = World.Add<HexNormal>(go, "_arrowedTraversContainer", travers, "_arrowedNeighbor", neighbor);
                    selectable = World.Add<HexNormalSelectable>(go);
                    break;
            }
            // These shared links are set after the switch, so every type gets its owner, visual,
            // locators, definition and selectable the same way.
            World.Set(selectable, "_owner", go);
            World.Set(hexagon, "_visual", visual);
            World.Set(hexagon, "_neighborsLocators", locators);
            // The definition records the type, the spawn-point flag and the player id given to
            // this call. Tiles built by Register get no spawn point and -1.
            World.Set(hexagon, "_definition", World.New(typeof(HexagonDefinition), "HexagonType", type, "IsSpawnPoint", spawnPoint, "PlayerId", playerId));
            World.Set(hexagon, "_selectable", selectable);
            return go;
        }

        /// <summary>
        /// Builds the arrows tile: its visuals, UI and hint children, a drag trigger for rotation,
        /// and two arrow entries. The origin shadow starts inactive.
        /// </summary>
        private static Hexagon MakeArrows(GameObject go)
        {
            HexArrows arrows = World.Add<HexArrows>(go, "_visualsContainer", World.Obj("Visuals", go), "_sleepingParticles", World.Particles("SleepingParticles", go),
                "_rotationEndDust", World.Obj("RotationEndDust", go), "_worldUIAnimator", World.Animate(World.Obj("WorldUI", go), Animations.Panel),
                "_staticUIComponents", World.Obj("StaticUI", go), "_originShadow", World.Inactive(World.Obj("OriginShadow", go)),
                "_rotationHintAnimator", World.Animate(World.Obj("RotationHint", go), Animations.Panel));
            GameObject neighbor = World.Obj("ArrowedNeighbor", go);
            World.Add<ArrowedNeighbor>(neighbor);
            World.Set(arrows, "_arrowedNeighbor", neighbor);
            // Drag begin, update and end are routed to the rotation methods in that order, so
            // dragging the tile turns its arrows. This comes on top of the tap handling its
            // selectable gives.
            DragTrigger drag = World.Add<DragTrigger>(go);
            drag.BeginDrag.Add(arrows.RotationStart);
            drag.Drag.Add(arrows.RotationUpdate);
            drag.EndDrag.Add(arrows.RotationEnd);
            // One arrow to the neighbour on the tile's right and one jumping over it.
            Transform near = World.Obj("Arrow_1x", go, new Vector3(1f, 0f, 0f)).transform;
            // The far arrow at x = 2 reaches past the neighbour at x = 1. The bridge at x = 1 is
            // attached to the far arrow's entry.
            Transform far = World.Obj("Arrow_2x", go, new Vector3(2f, 0f, 0f)).transform;
            Transform bridge = World.Obj("Arrow_2x_Bridge", go, new Vector3(1f, 0f, 0f)).transform;
            // Entry order matters to readers of ArrowsNeighborsData: the one-step arrow comes
            // first, then the two-step arrow with its single bridge.
            arrows.ArrowsNeighborsData.Add((HexArrows.ArrowedNeighbor)World.New(typeof(HexArrows.ArrowedNeighbor), "Name", "Arrow_1x", "Locator", near));
            arrows.ArrowsNeighborsData.Add((HexArrows.ArrowedNeighbor)World.New(typeof(HexArrows.ArrowedNeighbor), "Name", "Arrow_2x", "Locator", far,
                "Bridges", World.ListOf(bridge)));
            return arrows;
        }

        /// <summary>
        /// Builds the detonator tile: a container with the catapult, the put-bomb hint, and a
        /// detonator component that points at the coloured child, the bomb snap point, the
        /// notification and the hint particles.
        /// </summary>
        private static Hexagon MakeDetonator(GameObject go)
        {
            GameObject container = World.Obj("VisualContainer", go);
            World.Obj("Catapult", container);
            GameObject hint = World.Obj("DetonateHint", go);
            World.Add<DetonatorPutBombHint>(hint);
            // A bomb snaps 0.5 above the tile centre.
            HexDetonator detonator = World.Add<HexDetonator>(go, "_hexColored", World.Obj("Colored", go), "_bombSnapPosition", World.Obj("BombSnap", go, new Vector3(0f, 0.5f, 0f)).transform,
                "_anmNotification", World.Obj(Animations.Notification, go).transform, "_placeBombHintParticles", World.Particles("PlaceBombHint", go),
                "_visualHintForDetonate", hint);
            // The animator is assigned after the component is created, through Set, and uses the
            // Detonator controller.
            World.Set(detonator, "_unitAnimator", World.Animate(go, Animations.Detonator));
            return detonator;
        }

        // ---- units --------------------------------------------------------------------------------------------

        public static GameObject MakeCharacter(string name, int playerId, GameObject parent)
        {
            // Builds a selectable, animated character for one player. Its colour comes from
            // PlayerColors[playerId], so playerId has to lie between 0 and 3.
            GameObject go = Under(name, parent);
            Animator animator = World.Animate(go, Animations.Character);
            SphereCollider collider = World.Add<SphereCollider>(go);
            // With a centre 0.5 up and a radius of 0.3, the touch sphere covers heights 0.2 to
            // 0.8, around the body rather than at the tile surface.
            collider.center = new Vector3(0f, 0.5f, 0f);
            collider.radius = 0.3f;
            Touches.Selectable selectable = World.Add<Touches.Selectable>(go, "_owner", go,
                "_selectionMode", valdetix.TouchManager.Selectable.SelectionMode.TOUCH_BEGAN_REACTION);
            // The normal material takes the player's colour and the highlight material is white.
            // Only the body is listed in _highlightObjects, so the body is the only object whose
            // material changes between the two.
            Material normal = World.Mat("Knight_" + playerId, PlayerColors[playerId]);
            Material highlight = World.Mat("Knight_" + playerId + "_Highlight", Color.white);
            GameObject body = World.Obj("Body", go);
            World.Mesh(body, normal);
            GameObject extended = World.Obj("Extended", go);
            World.Add<Effects.TrailsCtrl>(World.Obj("TrailsCtrl", extended));
            // Child offsets: the bomb container sits 0.8 up and 0.3 forward, and the weapons
            // locator sits 0.6 up and 0.3 to the side. The shield visual starts inactive.
            Character character = World.Add<Character>(go,
                "_bombContainer", World.Obj("BombContainer", go, new Vector3(0f, 0.8f, 0.3f)),
                "_weaponsLocator", World.Obj("WeaponsLocator", go, new Vector3(0.3f, 0.6f, 0f)),
                "_shieldVisual", World.Inactive(World.Obj("ShieldVisual", go)),
                "_shadow", World.Obj("shadow", go),
                "_anmNotification", World.Obj(Animations.Notification, go).transform,
                "_jumpingDustParticles", World.Particles("JumpingDust", go),
                "_attackEnemyHintAnimator", World.Animate(World.Obj("AttackEnemyHint", go), Animations.Panel));
            World.Set(character, "_playerId", playerId);
            World.Set(character, "_selectable", selectable);
            World.Set(character, "_unitAnimator", animator);
            World.Set(character, "_materialNormal", normal);
            World.Set(character, "_materialHighlight", highlight);
            World.Set(character, "_highlightObjects", World.ListOf(body));
            // The attack, freeze and highlight target visuals all start inactive, so a new
            // character shows none of them.
            World.Set(character, "_targetedVisuals", World.ListOf(World.Inactive(World.Obj("AttackTarget", go)),
                World.Inactive(World.Obj("FreezeTarget", go)), World.Inactive(World.Obj("Highlight", go))));
            return go;
        }

        public static GameObject MakeBomb(int playerId, GameObject parent)
        {
            // The object is named after its player, for example "Bomb_0". Its id, collectable type
            // and Bomb animator are set after the component is created.
            GameObject go = Under("Bomb_" + playerId, parent);
            GameObject visuals = World.Obj("Visuals", go);
            World.Obj("Charge", visuals, new Vector3(0f, 0.3f, 0f));
            World.Obj("shadow", visuals);
            Bomb bomb = World.Add<Bomb>(go, "_takeBombHintAnimator", World.Animate(World.Obj("TakeBombHint", go), Animations.Panel));
            World.Set(bomb, "_collectableType", Collectable.CollectableType.BOMB);
            World.Set(bomb, "_playerId", playerId);
            World.Set(bomb, "_unitAnimator", World.Animate(go, Animations.Bomb));
            return go;
        }

        private static GameObject MakeFlyingBomb()
        {
            GameObject go = Root("FlyingBomb");
            // The renderer starts with the black material. _playerMaterials lists players 0 to 3
            // in order, so an index into it is a player id.
            World.Add<FlyingBomb>(go, "_renderer", World.Mesh(go, World.Mat("FlyingBomb", Color.black)),
                "_playerMaterials", World.ListOf(World.Mat("FlyingBomb_0", PlayerColors[0]), World.Mat("FlyingBomb_1", PlayerColors[1]),
                    World.Mat("FlyingBomb_2", PlayerColors[2]), World.Mat("FlyingBomb_3", PlayerColors[3])),
                "_taleParticles", World.ListOf(World.Particles("Tale", go)));
            return go;
        }

        /// <summary>
        /// Picks the powerup component from the name, then sets the fields every powerup shares.
        /// Unlike bombs, powerups get player id -1.
        /// </summary>
        private static GameObject MakePowerup(string name)
        {
            GameObject go = Root(name);
            Powerup powerup;
            Powerup.Type type;
            switch (name)
            {
                case "Shield": powerup = World.Add<PowerupShield>(go); type = Powerup.Type.SHIELD; break;
                case "FreezeEnemy": powerup = World.Add<PowerupFreezeEnemy>(go); type = Powerup.Type.FREEZE_ENEMY; break;
                case "DockEnemy": powerup = World.Add<PowerupDockEnemy>(go); type = Powerup.Type.DOCK_ENEMY; break;
                case "ShuffleEnemies": powerup = World.Add<PowerupShuffleEnemies>(go); type = Powerup.Type.SHUFFLE_ENEMIES; break;
                case "RotateArrows": powerup = World.Add<PowerupRotateArrows>(go); type = Powerup.Type.ROTATE_ARROWS; break;
                // Default covers "Teleport" and also any name with no case of its own.
                default: powerup = World.Add<PowerupTeleport>(go); type = Powerup.Type.TELEPORT; break;
            }
            World.Set(powerup, "_type", type);
            World.Set(powerup, "_visuals", World.Obj("Visuals", go));
            World.Set(powerup, "_particles", World.Particles("Particles", go));
            World.Set(powerup, "_collectableType", Collectable.CollectableType.POWERUP);
            World.Set(powerup, "_playerId", -1);
            return go;
        }

        /// <summary>
        /// For each weapon it registers three things: the weapon prefab, a trail prefab and a
        /// player material set. It then registers a Thor hammer with a particles locator 0.5
        /// forward, and a material set for each character.
        /// </summary>
        private static void MakeWeapons()
        {
            foreach (string name in WeaponNames)
            {
                Resource("Prefabs/Weapons/" + name, MakeWeapon(name, null));
                GameObject trail = Root("WeaponTrail_" + name);
                World.Add<WeaponTrail>(trail);
                Resource("Prefabs/Weapons/WeaponTrail_" + name, trail);
                Resource("Prefabs/Common/Materials/Weapons/" + name + "Materials", PlayerMaterials(name + "Materials"));
            }
            GameObject hammer = Root("ThorHammer");
            World.Obj("ParticlesLocator", hammer, new Vector3(0f, 0f, 0.5f));
            Resource("Prefabs/Weapons/ThorHammer", hammer);
            foreach (string name in CharacterNames)
            {
                Resource("Prefabs/Common/Materials/Characters/" + name + "Materials", PlayerMaterials(name + "Materials"));
            }
        }

        /// <summary>
        /// Public so scenes can attach a weapon under a parent. The "Bone" child is created with
        /// the weapon.
        /// </summary>
        public static GameObject MakeWeapon(string name, GameObject parent)
        {
            GameObject weapon = Under(name, parent);
            World.Mesh(weapon, World.Mat(name, Color.gray));
            World.Obj("Bone", weapon);
            return weapon;
        }

        // Children named by player id (and "<id>_Highlight", "Shadow") whose renderers carry the materials.
        private static GameObject PlayerMaterials(string name)
        {
            // For the name "SwordMaterials" and player 2 this gives child "2" with material
            // "SwordMaterials_2", and child "2_Highlight" with white material
            // "SwordMaterials_2_Highlight". Concatenating with "" turns the player number into the
            // child name.
            GameObject go = Root(name);
            for (int player = 0; player < PlayerColors.Length; player++)
            {
                World.Mesh(World.Obj("" + player, go), World.Mat(name + "_" + player, PlayerColors[player]));
                World.Mesh(World.Obj(player + "_Highlight", go), World.Mat(name + "_" + player + "_Highlight", Color.white));
            }
            // A single black Shadow child is shared by all players.
            World.Mesh(World.Obj("Shadow", go), World.Mat(name + "_Shadow", Color.black));
            return go;
        }

        // A character model (result screen, customization): a rig with the hand and head notification bones.
        public static GameObject MakeModel(string name, GameObject parent)
        {
            // Adds an Animator with no controller assigned here. The bone chain is Root, HIPS,
            // spine, chest; from the chest, one branch runs through the right arm to hand_loc_R
            // and another through neck and head to notification.
            GameObject go = Under(name, parent);
            World.Add<Animator>(go);
            GameObject chest = World.Obj("chest", World.Obj("spine", World.Obj("HIPS", World.Obj("Root", go))));
            World.Obj("hand_loc_R", World.Obj("forearm_R", World.Obj("arm_R", World.Obj("shoulders_R", chest))));
            World.Obj("notification", World.Obj("head", World.Obj("neck", chest)));
            World.Mesh(World.Obj("body", go), World.Mat(name + "Body", Color.white));
            World.Mesh(World.Obj("shadow", go), World.Mat(name + "Shadow", Color.black));
            return go;
        }

        // ---- effects and sounds -------------------------------------------------------------------------------

        private static T Effect<T>(string name, RuntimeAnimatorController controller, bool waitingForEnd) where T : GOEffect
        {
            // _waitingForEnd and _executeImmediately are always set to opposite values. Passing
            // true makes the effect wait for its end and not run at once.
            GameObject go = Root(name);
            T effect = World.Add<T>(go, "_waitingForEnd", waitingForEnd, "_executeImmediately", !waitingForEnd);
            // A null controller leaves the effect without an animator. The finger pushes, the vote
            // win, the starter particles, the twister and the rocket are built this way.
            if (controller != null)
            {
                World.Set(effect, "_animator", World.Animate(go, controller));
            }
            // Registration happens inside this method, so callers only add their extra fields to
            // the returned component.
            Resource("Prefabs/GOEffects/" + name, go);
            return effect;
        }

        private static void MakeEffects()
        {
            // The four finger-push variants have the same structure and differ only in name and
            // resource path.
            foreach (string name in new[] { "GOE_push", "GOE_TutorialPush", "GOE_TutorialPushHexagon", "GOE_TutorialFirstJumpPush" })
            {
                FingerPush push = Effect<FingerPush>(name, null, false);
                GameObject go = push.gameObject;
                World.Set(push, "_glowObject", World.Obj("Glow", go));
                World.Set(push, "_fingerSpriteObj", World.Obj("Finger", go));
                World.Set(push, "_fingerSpriteContainer", World.Obj("FingerContainer", go));
            }
            Effect<GOEffect>("GOE_missing", Animations.Effect, false);
            Effect<GOEffect>("GOE_bombRespawn", Animations.Effect, false);
            Effect<Aiming>("GOE_Aiming", Animations.EffectIdle, false);
            Effect<GOE.DeadCharacter>("GOE_deadCharacter", Animations.EffectCheckpoint, false);
            // The two portal effects are the only ones built with waitingForEnd set to true.
            Effect<Portal>("GOE_portalStart", Animations.Effect, true);
            PortalTarget target = Effect<PortalTarget>("GOE_portalEnd", Animations.Effect, true);
            World.Set(target, "_particleSystem", World.Particles("Particles", target.gameObject));
            StartingVoteWin win = Effect<StartingVoteWin>("GOE_startingVoteWin", null, false);
            World.Set(win, "_particles", World.Particles("Particles", win.gameObject));
            StarterParticles starter = Effect<StarterParticles>("GOE_StarterParticles", null, false);
            World.Set(starter, "_flyingParticles", World.Particles("Flying", starter.gameObject));
            World.Set(starter, "_explosionParticles", World.Particles("Explosion", starter.gameObject));
            // The twister and the rocket take their particles as lists, each holding one system.
            Twister twister = Effect<Twister>("GOE_Twister", null, false);
            World.Set(twister, "_particles", World.ListOf(World.Particles("Particles", twister.gameObject)));
            Rocket rocket = Effect<Rocket>("GOE_Rocket", null, false);
            World.Set(rocket, "_rocketVisual", World.Obj("Visual", rocket.gameObject));
            World.Set(rocket, "_taleParticles", World.ListOf(World.Particles("Tale", rocket.gameObject)));
            World.Set(rocket, "_explosionParticles", World.ListOf(World.Particles("Explosion", rocket.gameObject)));
            // The rocket's duration is fixed at 1.0 in the prefab.
            World.Set(rocket, "_duration", 1.0f);
            Freeze freeze = Effect<Freeze>("GOE_Freeze", Animations.Freeze, false);
            GameObject visual = World.Obj("Visual", freeze.gameObject);
            GameObject ice = World.Obj("Ice", visual);
            // Three ice edges start at zero scale, so the ice shows nothing until something scales
            // the edges up.
            for (int i = 0; i < 3; i++)
            {
                World.Obj("Edge_" + i, ice).transform.localScale = Vector3.zero;
            }
            World.Set(freeze, "_visual", visual);
            World.Set(freeze, "_shadow", World.Obj("Shadow", freeze.gameObject));
            World.Set(freeze, "_defrostPrticles", World.Particles("Defrost", freeze.gameObject));
            World.Set(freeze, "_snowParticles", World.Particles("Snow", freeze.gameObject));
        }

        private static GameObject MakeSound(string name)
        {
            GameObject go = Root("GOE_SFX_" + name);
            // playOnAwake is off, so the source does not play when the object is created.
            AudioSource source = World.Add<AudioSource>(go);
            source.playOnAwake = false;
            // Each sound effect holds one clip named after the sound. It runs immediately and does
            // not wait for its end, the reverse of the portal effects.
            World.Add<AudioEffect>(go, "_audioSource", source, "_clips", World.ListOf(new AudioClip(name, 0.1f)),
                "_waitingForEnd", false, "_executeImmediately", true);
            return go;
        }
    }
}
