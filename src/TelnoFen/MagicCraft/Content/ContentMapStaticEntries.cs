/*
 * Defines the typed rows of the deploy content package and the ContentMap that holds them.
 * ContentMap.Deserialize reads each named table into a static field, either as a single settings
 * object via FillSettings or as a dictionary via ReadInt or ReadString. A dictionary's key type
 * matches whether its row class sets intKey or stringKey. Each row reads its columns by exact name
 * through TryGetInt, TryGetString and TryGetFloat and sets its key between two base.Deserialize
 * calls; several rows also prefix a content folder to a stored bundle or file name.
 */
using System.Collections.Generic;
using TelnoFen;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the artikul_models table, keyed by its id. The bundle column names an asset under
    /// content/artikul_models.
    /// </summary>
    public class ArtikulModelsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public string  bundle;

        /// <summary>
        /// Plain concatenation: bundle "axe" gives content/artikul_models/axe. A null or empty
        /// bundle yields only the folder path with its trailing slash.
        /// </summary>
        public string GetFullBundlePath()
        {
            return "content/artikul_models/" + bundle;
        }

        public override void Deserialize()
        {
            // Every row runs base.Deserialize both before and after reading its columns. The key
            // is assigned in between, so only the closing call sees the parsed key.
            base.Deserialize();

            // Column names are matched literally against the package, so renaming a field here
            // does not change which column it reads, but editing the string does.
            id     = TryGetInt("id");
            this.intKey = id;
            title  = TryGetString("title");
            bundle = TryGetString("bundle");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of artikul_skills pairing an artikul_id with a skill_id string and an integer value.
    /// </summary>
    public class ArtikulSkillsEntries : ContentItem
    {
        public int     artikul_id;
        public string  skill_id;
        public int     value;

        private static int rows_;

        public override void Deserialize()
        {
            base.Deserialize();

            artikul_id = TryGetInt("artikul_id");
            // The table has no row id and an artikul may have several skill rows, so each row is
            // keyed by a running count and every one is kept.
            this.intKey = rows_++;
            skill_id = TryGetString("skill_id");
            value = TryGetInt("value");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the atlases table, keyed by id, with a bundle name resolved under content/atlases.
    /// </summary>
    public class AtlasesEntries : ContentItem
    {
        public int     id;
        public string  title;
        public string  bundle;

        public string GetFullBundlePath()
        {
            // Example: bundle "ui" resolves to content/atlases/ui.
            return "content/atlases/" + bundle;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            title  = TryGetString("title");
            bundle = TryGetString("bundle");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of bonus_items, keyed by its own id. type_id and field are kept as strings and value as
    /// an int; interpreting them is left to the code that reads the table.
    /// </summary>
    public class BonusItemsEntries : ContentItem
    {
        public int     id;
        public int     bonus_id;
        public string  type_id;
        public string  field;
        public int     value;

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            bonus_id = TryGetInt("bonus_id");
            type_id  = TryGetString("type_id");
            field    = TryGetString("field");
            value    = TryGetInt("value");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the bonuses table: just an int key and a title.
    /// </summary>
    public class BonusesEntries : ContentItem
    {
        public int     id;
        public string  title;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            title  = TryGetString("title");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the buildings table, keyed by id.
    /// </summary>
    public class BuildingsEntries : ContentItem
    {
        public int     id;
        public int     fuel_type_id;
        public string  title;

        public override void Deserialize()
        {
            base.Deserialize();

            id           = TryGetInt("id");
            this.intKey = id;
            // fuel_type_id is read as an int, while FuelTypes is keyed by string ids, so any
            // lookup there needs a conversion.
            fuel_type_id = TryGetInt("fuel_type_id");
            title        = TryGetString("title");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Holds the whole client_settings table as one object filled through FillSettings. It sets
    /// neither intKey nor stringKey because it is not stored in a dictionary.
    /// </summary>
    public class ClientSettingsEntries : ContentItem
    {
        public int     backpackCraftSize;
        public int     backpackSize;
        public int     ChatReconnectDelay;
        public float   CloudsHeight;
        public string  commonslandZip;
        public float   dayLength;
        public int     dayShift;
        public int     errorBlock;
        public int     errorTexture;
        /// <summary>
        /// fogColor, spawnPosition and spawnRotation arrive as plain strings and are not parsed
        /// here.
        /// </summary>
        public string  fogColor;
        public int     fogLinearEnd;
        public int     fogLinearStart;
        public float   gravity;
        public float   InteractionDistance;
        public float   interactionMeleeCombatDistance;
        public int     MessageLimitCount;
        public float   MessageLimitTime;
        public int     panelSize;
        public int     pingTimeInterval;
        public float   playerCameraHeight;
        public int     playerFallSpeed;
        public float   playerHeight;
        public float   playerJumpHeight;
        public int     playerMaxFallSpeed;
        public float   playerMoveSpeed;
        public float   playerRadius;
        public string  privateIslandZip;
        public string  RateURL;
        public string  serverUnityVersion;
        public string  spawnPosition;
        public string  spawnRotation;
        public int     storageSize;
        public int     targetDistanceMax;
        public int     targetDistanceMin;
        public int     timeToSaveInterval;
        public int     visibilityDistanceMax;
        public int     visibilityDistanceStart;
        /// <summary>
        /// Both atlas bundle names are read on every platform; choosing between them is left to the
        /// reader.
        /// </summary>
        public string  voxelAtlasBundle;
        public string  voxelAtlasBundleAndroid;
        public int     workbenchCraftSize;

        public override void Deserialize()
        {
            base.Deserialize();

            // Keys keep the package's mixed casing, such as ChatReconnectDelay beside
            // backpackCraftSize. Each string must match its column exactly, case included.
            backpackCraftSize              = TryGetInt("backpackCraftSize");
            backpackSize                   = TryGetInt("backpackSize");
            ChatReconnectDelay             = TryGetInt("ChatReconnectDelay");
            // Float columns go through TryGetFloat and int columns through TryGetInt, so changing
            // a field's type here also means changing its getter.
            CloudsHeight                   = TryGetFloat("CloudsHeight");
            commonslandZip                 = TryGetString("commonslandZip");
            dayLength                      = TryGetFloat("dayLength");
            dayShift                       = TryGetInt("dayShift");
            errorBlock                     = TryGetInt("errorBlock");
            errorTexture                   = TryGetInt("errorTexture");
            fogColor                       = TryGetString("fogColor");
            fogLinearEnd                   = TryGetInt("fogLinearEnd");
            fogLinearStart                 = TryGetInt("fogLinearStart");
            gravity                        = TryGetFloat("gravity");
            InteractionDistance            = TryGetFloat("InteractionDistance");
            interactionMeleeCombatDistance = TryGetFloat("interactionMeleeCombatDistance");
            MessageLimitCount              = TryGetInt("MessageLimitCount");
            MessageLimitTime               = TryGetFloat("MessageLimitTime");
            panelSize                      = TryGetInt("panelSize");
            pingTimeInterval               = TryGetInt("pingTimeInterval");
            playerCameraHeight             = TryGetFloat("playerCameraHeight");
            playerFallSpeed                = TryGetInt("playerFallSpeed");
            playerHeight                   = TryGetFloat("playerHeight");
            playerJumpHeight               = TryGetFloat("playerJumpHeight");
            playerMaxFallSpeed             = TryGetInt("playerMaxFallSpeed");
            playerMoveSpeed                = TryGetFloat("playerMoveSpeed");
            playerRadius                   = TryGetFloat("playerRadius");
            privateIslandZip               = TryGetString("privateIslandZip");
            RateURL                        = TryGetString("RateURL");
            serverUnityVersion             = TryGetString("serverUnityVersion");
            spawnPosition                  = TryGetString("spawnPosition");
            spawnRotation                  = TryGetString("spawnRotation");
            storageSize                    = TryGetInt("storageSize");
            targetDistanceMax              = TryGetInt("targetDistanceMax");
            targetDistanceMin              = TryGetInt("targetDistanceMin");
            timeToSaveInterval             = TryGetInt("timeToSaveInterval");
            visibilityDistanceMax          = TryGetInt("visibilityDistanceMax");
            visibilityDistanceStart        = TryGetInt("visibilityDistanceStart");
            voxelAtlasBundle               = TryGetString("voxelAtlasBundle");
            voxelAtlasBundleAndroid        = TryGetString("voxelAtlasBundleAndroid");
            workbenchCraftSize             = TryGetInt("workbenchCraftSize");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// An axis-aligned box from x1..x2, y1..y2, z1..z2 on the island island_id. The bounds are
    /// stored as read, so nothing here makes x1 the smaller corner.
    /// </summary>
    public class CommonIslandInvariableAreasEntries : ContentItem
    {
        public int     id;
        public int     island_id;
        public int     x1;
        public int     x2;
        public int     y1;
        public int     y2;
        public int     z1;
        public int     z2;

        public override void Deserialize()
        {
            base.Deserialize();

            id        = TryGetInt("id");
            this.intKey = id;
            island_id = TryGetInt("island_id");
            x1        = TryGetInt("x1");
            x2        = TryGetInt("x2");
            y1        = TryGetInt("y1");
            y2        = TryGetInt("y2");
            z1        = TryGetInt("z1");
            z2        = TryGetInt("z2");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Same columns as IslandObjectsEntries, except that island_id takes the place of template_id.
    /// </summary>
    public class CommonIslandObjectsEntries : ContentItem
    {
        public int     id;
        public int     island_id;
        public int     object_model_id;
        public string  pos;
        public string  rotation;
        /// <summary>
        /// Read with TryGetInt like every other int column, so this row has no separate null
        /// marker.
        /// </summary>
        public int     target_id;         //nullable

        public override void Deserialize()
        {
            base.Deserialize();

            id              = TryGetInt("id");
            this.intKey = id;
            island_id       = TryGetInt("island_id");
            object_model_id = TryGetInt("object_model_id");
            pos             = TryGetString("pos");
            rotation        = TryGetString("rotation");
            target_id       = TryGetInt("target_id");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of common_island_spawn_points. pos and rotation stay as strings, in the same form as the
    /// object rows.
    /// </summary>
    public class CommonIslandSpawnPointsEntries : ContentItem
    {
        public int     id;
        public int     island_id;
        public string  pos;
        public string  rotation;

        public override void Deserialize()
        {
            base.Deserialize();

            id        = TryGetInt("id");
            this.intKey = id;
            island_id = TryGetInt("island_id");
            pos       = TryGetString("pos");
            rotation  = TryGetString("rotation");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Every table here is static, so each Deserialize replaces what all readers of ContentMap see,
    /// whichever instance ran it.
    /// </summary>
    public class ContentMap : ContentMapHardCoded
    {
        /// <summary>
        /// The two settings tables are single objects. Every other table is a dictionary keyed by
        /// its rows' intKey or stringKey.
        /// </summary>
        public static ClientSettingsEntries ClientSettings;
        public static VoxelSettingsEntries VoxelSettings;
        public static Dictionary<int, ArtikulsEntries> Artikuls;
        public static Dictionary<int, ArtikulModelsEntries> ArtikulModels;
        public static Dictionary<int, ArtikulSkillsEntries> ArtikulSkills;
        public static Dictionary<int, AtlasesEntries> Atlases;
        public static Dictionary<int, BonusesEntries> Bonuses;
        public static Dictionary<int, BonusItemsEntries> BonusItems;
        public static Dictionary<int, BuildingsEntries> Buildings;
        public static Dictionary<int, DurabilityTypesEntries> DurabilityTypes;
        /// <summary>
        /// FuelTypes, GameSettings and IslandSettings are the only string-keyed tables, matching
        /// the rows that set stringKey.
        /// </summary>
        public static Dictionary<string, FuelTypesEntries> FuelTypes;
        public static Dictionary<string, GameSettingsEntries> GameSettings;
        public static Dictionary<int, InstrumentsEntries> Instruments;
        public static Dictionary<string, IslandSettingsEntries> IslandSettings;
        public static Dictionary<int, IslandsEntries> Islands;
        public static Dictionary<int, IslandObjectsEntries> IslandObjects;
        public static Dictionary<int, CommonIslandsEntries> CommonIslands;
        public static Dictionary<int, CommonIslandObjectsEntries> CommonIslandObjects;
        public static Dictionary<int, CommonIslandSpawnPointsEntries> CommonIslandSpawnPoints;
        public static Dictionary<int, CommonIslandInvariableAreasEntries> CommonIslandInvariableAreas;
        public static Dictionary<int, ObjectModelsEntries> ObjectModels;
        public static Dictionary<int, PersRacesEntries> PersRaces;
        public static Dictionary<int, PersClassesEntries> PersClasses;
        public static Dictionary<int, RecipesEntries> Recipes;
        public static Dictionary<int, RecipeGroupsEntries> RecipeGroups;
        public static Dictionary<int, RecipeBuildingsEntries> RecipeBuildings;
        public static Dictionary<int, RecipeItemsEntries> RecipeItems;
        public static Dictionary<int, SkinsEntries> Skins;
        public static Dictionary<int, SoundsEntries> Sounds;
        public static Dictionary<int, SoundGroupsEntries> SoundGroups;
        public static Dictionary<int, SoundGroupLinksEntries> SoundGroupLinks;
        public static Dictionary<int, TexturesEntries> Textures;
        public static Dictionary<int, VoxelsEntries> Voxels;
        public static Dictionary<int, VoxelModelsEntries> VoxelModels;
        public static Dictionary<int, VoxelTexturesEntries> VoxelTextures;
        public static Dictionary<int, VoxelLogicSettingsEntries> VoxelLogicSettings;
        public static Dictionary<int, VoxelOptionsEntries> VoxelOptions;

        public override void Deserialize()
        {
            // The settings objects are filled first. The order of the later tables has no effect
            // within this class, because no row shown here reads another table while
            // deserializing.
            ClientSettings             = FillSettings<ClientSettingsEntries>("client_settings");
            VoxelSettings              = FillSettings<VoxelSettingsEntries>("voxel_settings");
            Artikuls                   = ReadInt<ArtikulsEntries>("artikuls");
            ArtikulModels              = ReadInt<ArtikulModelsEntries>("artikul_models");
            ArtikulSkills              = ReadInt<ArtikulSkillsEntries>("artikul_skills");
            Atlases                    = ReadInt<AtlasesEntries>("atlases");
            Bonuses                    = ReadInt<BonusesEntries>("bonuses");
            BonusItems                 = ReadInt<BonusItemsEntries>("bonus_items");
            Buildings                  = ReadInt<BuildingsEntries>("buildings");
            DurabilityTypes            = ReadInt<DurabilityTypesEntries>("durability_types");
            // ReadString is used for exactly the row types that set stringKey; every other table
            // uses ReadInt with intKey.
            FuelTypes                  = ReadString<FuelTypesEntries>("fuel_types");
            GameSettings               = ReadString<GameSettingsEntries>("game_settings");
            Instruments                = ReadInt<InstrumentsEntries>("instruments");
            IslandSettings             = ReadString<IslandSettingsEntries>("island_settings");
            Islands                    = ReadInt<IslandsEntries>("islands");
            IslandObjects              = ReadInt<IslandObjectsEntries>("island_objects");
            CommonIslands              = ReadInt<CommonIslandsEntries>("common_islands");
            CommonIslandObjects        = ReadInt<CommonIslandObjectsEntries>("common_island_objects");
            CommonIslandSpawnPoints    = ReadInt<CommonIslandSpawnPointsEntries>("common_island_spawn_points");
            CommonIslandInvariableAreas = ReadInt<CommonIslandInvariableAreasEntries>("common_island_invariable_areas");
            ObjectModels               = ReadInt<ObjectModelsEntries>("object_models");
            PersRaces                  = ReadInt<PersRacesEntries>("pers_races");
            PersClasses                = ReadInt<PersClassesEntries>("pers_classes");
            Recipes                    = ReadInt<RecipesEntries>("recipes");
            RecipeGroups               = ReadInt<RecipeGroupsEntries>("recipe_groups");
            RecipeBuildings            = ReadInt<RecipeBuildingsEntries>("recipe_buildings");
            RecipeItems                = ReadInt<RecipeItemsEntries>("recipe_items");
            Skins                      = ReadInt<SkinsEntries>("skins");
            Sounds                     = ReadInt<SoundsEntries>("sounds");
            SoundGroups                = ReadInt<SoundGroupsEntries>("sound_groups");
            SoundGroupLinks            = ReadInt<SoundGroupLinksEntries>("sound_group_links");
            Textures                   = ReadInt<TexturesEntries>("textures");
            Voxels                     = ReadInt<VoxelsEntries>("voxels");
            VoxelModels                = ReadInt<VoxelModelsEntries>("voxel_models");
            VoxelTextures              = ReadInt<VoxelTexturesEntries>("voxel_textures");
            VoxelLogicSettings         = ReadInt<VoxelLogicSettingsEntries>("voxel_logic_settings");
            VoxelOptions               = ReadInt<VoxelOptionsEntries>("voxel_options");

            // Runs after every table is assigned, so all the static fields are already set when
            // the base class continues.
            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of durability_types: an int key and a title. Its keys share the int space of
    /// InstrumentsEntries.durability_type_id.
    /// </summary>
    public class DurabilityTypesEntries : ContentItem
    {
        public int     id;
        public string  title;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            title  = TryGetString("title");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Keyed by its string id through stringKey, which is why ContentMap reads this table with
    /// ReadString.
    /// </summary>
    public class FuelTypesEntries : ContentItem
    {
        public string  id;
        public string  title;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetString("id");
            this.stringKey = id;
            title  = TryGetString("title");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Plain id and value string pairs, keyed by id. The value stays a string, so any numeric or
    /// boolean conversion belongs to the caller.
    /// </summary>
    public class GameSettingsEntries : ContentItem
    {
        public string  id;
        public string  value;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetString("id");
            this.stringKey = id;
            value  = TryGetString("value");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the instruments table, keyed by id. durability_type_id is an int of the same type as
    /// the DurabilityTypes keys.
    /// </summary>
    public class InstrumentsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public int     durability_type_id;
        public int     durability;
        public int     damage;
        public int     damage_common;

        public override void Deserialize()
        {
            base.Deserialize();

            id                 = TryGetInt("id");
            this.intKey = id;
            title              = TryGetString("title");
            durability_type_id = TryGetInt("durability_type_id");
            durability         = TryGetInt("durability");
            damage             = TryGetInt("damage");
            damage_common      = TryGetInt("damage_common");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Same columns as CommonIslandObjectsEntries, but grouped by template_id instead of island_id.
    /// </summary>
    public class IslandObjectsEntries : ContentItem
    {
        public int     id;
        public int     template_id;
        public int     object_model_id;
        public string  pos;
        public string  rotation;
        public int     target_id;         //nullable

        public override void Deserialize()
        {
            base.Deserialize();

            id              = TryGetInt("id");
            this.intKey = id;
            template_id     = TryGetInt("template_id");
            object_model_id = TryGetInt("object_model_id");
            pos             = TryGetString("pos");
            rotation        = TryGetString("rotation");
            target_id       = TryGetInt("target_id");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// String-keyed by id, with a separate name column that is not used as the key, so lookups go
    /// by id.
    /// </summary>
    public class IslandSettingsEntries : ContentItem
    {
        public string  id;
        public string  name;
        public string  value;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetString("id");
            this.stringKey = id;
            name   = TryGetString("name");
            value  = TryGetString("value");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of object_models, keyed by id. type_id is an int and bundle resolves under
    /// content/object_models.
    /// </summary>
    public class ObjectModelsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public int     type_id;
        public string  bundle;

        public string GetFullBundlePath()
        {
            // Example: bundle "chest" resolves to content/object_models/chest.
            return "content/object_models/" + bundle;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id      = TryGetInt("id");
            this.intKey = id;
            title   = TryGetString("title");
            type_id = TryGetInt("type_id");
            bundle  = TryGetString("bundle");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Keyed by class_id rather than a column named id. Its four stats are stored as plain ints.
    /// </summary>
    public class PersClassesEntries : ContentItem
    {
        public int     class_id;
        public string  title;
        public string  description;
        public int     strength;
        public int     intelligence;
        public int     dexterity;
        public int     vitality;

        public override void Deserialize()
        {
            base.Deserialize();

            class_id     = TryGetInt("class_id");
            this.intKey = class_id;
            title        = TryGetString("title");
            description  = TryGetString("description");
            strength     = TryGetInt("strength");
            intelligence = TryGetInt("intelligence");
            dexterity    = TryGetInt("dexterity");
            vitality     = TryGetInt("vitality");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Keyed by race_id, with a title and description as read.
    /// </summary>
    public class PersRacesEntries : ContentItem
    {
        public int     race_id;
        public string  title;
        public string  description;

        public override void Deserialize()
        {
            base.Deserialize();

            race_id     = TryGetInt("race_id");
            this.intKey = race_id;
            title       = TryGetString("title");
            description = TryGetString("description");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of recipe_buildings, keyed by its own id. Finding the buildings for one recipe means
    /// filtering the table on recipe_id.
    /// </summary>
    public class RecipeBuildingsEntries : ContentItem
    {
        public int     id;
        public int     recipe_id;
        public int     building_id;

        public override void Deserialize()
        {
            base.Deserialize();

            id          = TryGetInt("id");
            this.intKey = id;
            recipe_id   = TryGetInt("recipe_id");
            building_id = TryGetInt("building_id");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of recipe_groups. sort_val is read as a float, so group ordering can fall between whole
    /// numbers.
    /// </summary>
    public class RecipeGroupsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public float   sort_val;

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            title    = TryGetString("title");
            sort_val = TryGetFloat("sort_val");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of recipe_items. x and y are ints read alongside recipe_id, artikul_id and artikul_cnt.
    /// Because rows are keyed by their own id, one recipe's rows are found by filtering on
    /// recipe_id.
    /// </summary>
    public class RecipeItemsEntries : ContentItem
    {
        public int     id;
        public int     recipe_id;
        public int     x;
        public int     y;
        public int     artikul_id;
        public int     artikul_cnt;

        public override void Deserialize()
        {
            base.Deserialize();

            id          = TryGetInt("id");
            this.intKey = id;
            recipe_id   = TryGetInt("recipe_id");
            x           = TryGetInt("x");
            y           = TryGetInt("y");
            artikul_id  = TryGetInt("artikul_id");
            artikul_cnt = TryGetInt("artikul_cnt");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the skins table. selectable is an int column, not a bool, so callers compare it with
    /// a number.
    /// </summary>
    public class SkinsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public int     selectable;
        public string  bundle;

        public string GetFullBundlePath()
        {
            // Example: bundle "knight" resolves to content/skins/knight.
            return "content/skins/" + bundle;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id         = TryGetInt("id");
            this.intKey = id;
            title      = TryGetString("title");
            selectable = TryGetInt("selectable");
            bundle     = TryGetString("bundle");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Link rows between group_id and sound_id, keyed by their own id. Collecting a group's sounds
    /// means scanning for matching group_id values.
    /// </summary>
    public class SoundGroupLinksEntries : ContentItem
    {
        public int     id;
        public int     group_id;
        public int     sound_id;

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            group_id = TryGetInt("group_id");
            sound_id = TryGetInt("sound_id");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    public class SoundGroupsEntries : ContentItem
    {
        public int     id;
        public string  title;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            title  = TryGetString("title");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the sounds table. Unlike the bundle rows, its path helper builds on filename.
    /// </summary>
    public class SoundsEntries : ContentItem
    {
        public int            id;
        public string         title;
        public string         filename;

        public string GetFullnamePath()
        {
            // Example: filename "step.ogg" resolves to content/sounds/step.ogg. A null filename
            // gives the bare folder path.
            return "content/sounds/" + filename;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            title    = TryGetString("title");
            filename = TryGetString("filename");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Only id, title, filename and flags come from the package. asset, file, textureAsset, atlasX
    /// and atlasY are never set by Deserialize and stay at their defaults until other code fills
    /// them.
    /// </summary>
    public class TexturesEntries : ContentItem
    {
        public int     id;
        public string  title;
        public string  filename;
        public int     flags;
        public UnityEngine.Texture2D asset;
        public TelnoFen.Infrastructure.FileSystem.FileHolder file;
        // Для атласов
        public UnityEngine.Texture textureAsset;
        public float atlasX;
        public float atlasY;

        public string GetFullnamePath()
        {
            // Example: filename "grass.png" resolves to content/textures/grass.png.
            return "content/textures/" + filename;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            title    = TryGetString("title");
            filename = TryGetString("filename");
            flags    = TryGetInt("flags");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Name and value pairs keyed by an int id, unlike the string-keyed IslandSettings and
    /// GameSettings. A lookup by name must scan the table.
    /// </summary>
    public class VoxelLogicSettingsEntries : ContentItem
    {
        public int     id;
        public string  name;
        public string  value;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            name   = TryGetString("name");
            value  = TryGetString("value");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of voxel_models, keyed by id, with a file resolved under content/voxel_models.
    /// </summary>
    public class VoxelModelsEntries : ContentItem
    {
        public int            id;
        public string         title;
        public string         filename;

        public string GetFullnamePath()
        {
            // Example: filename "tree.vox" resolves to content/voxel_models/tree.vox.
            return "content/voxel_models/" + filename;
        }

        public override void Deserialize()
        {
            base.Deserialize();

            id       = TryGetInt("id");
            this.intKey = id;
            title    = TryGetString("title");
            filename = TryGetString("filename");

            base.Deserialize();
        }

    }
}

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Same int-keyed name and value layout as VoxelLogicSettingsEntries, read from the
    /// voxel_options table.
    /// </summary>
    public class VoxelOptionsEntries : ContentItem
    {
        public int     id;
        public string  name;
        public string  value;

        public override void Deserialize()
        {
            base.Deserialize();

            id     = TryGetInt("id");
            this.intKey = id;
            name   = TryGetString("name");
            value  = TryGetString("value");

            base.Deserialize();
        }

    }
}
