using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.GameStates;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// The state's UI root, built from its prefab on first use and gone with the state's scene,
    /// plus the HUD's shared parts: the pop-up message, the target panel and the items atlas.
    /// </summary>
    public class NGUIManager : Singleton
    {
        private UIRootHierarchy uiRoot_;
        private TargetHierarchy targetHierarchy_;
        private UIAtlas atlas_;
        private string targetName_;
        private string targetPersId_;

        public UIRootHierarchy UiRoot
        {
            get
            {
                // Built once per manager, so nothing builds a new root while the scene unloads.
                if ((object)uiRoot_ == null)
                {
                    uiRoot_ = SingletonManager.Get<PrefabsManager>().InstantiateNGUI<UIRootHierarchy>(PrefabNamesNGUI.UIRoot);
                    uiRoot_.gameObject.layer = 5;
                }
                return uiRoot_;
            }
        }

        public UIPopupMessageBox UIPopUp { get; set; }

        /// <summary>
        /// The HUD's target panel; its button visits the target's island.
        /// </summary>
        public TargetHierarchy targetHierarchy
        {
            get { return targetHierarchy_; }
            set
            {
                targetHierarchy_ = value;
                EventDelegate.Set(value.goToIslandButton.onClick, GoToOtherPlayerIsland);
            }
        }

        public UIAtlas Atlas
        {
            get
            {
                if (atlas_ == null)
                {
                    atlas_ = SingletonManager.Get<PrefabsManager>().GetPrefab(PrefabNames.ItemsAtlas).GetComponent<UIAtlas>();
                }
                return atlas_;
            }
        }

        public override void Dispose()
        {
            if ((object)uiRoot_ != null)
            {
                Object.Destroy(uiRoot_.gameObject);
            }
        }

        /// <summary>
        /// Shows the player in the target panel, whose island the panel's button or O visits.
        /// </summary>
        public void SetTarget(string nickname, string persId)
        {
            targetName_ = nickname;
            targetPersId_ = persId;
            if (targetHierarchy_ != null)
            {
                targetHierarchy_.nameLabel.text = nickname;
                targetHierarchy_.gameObject.SetActive(true);
            }
        }

        public void RemoveTarget()
        {
            targetName_ = targetPersId_ = null;
            if (targetHierarchy_ != null)
            {
                targetHierarchy_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loads the island of the player in the target panel; with no target nothing happens.
        /// </summary>
        public void GoToOtherPlayerIsland()
        {
            if (targetPersId_ == null)
            {
                return;
            }
            DataStorage.otherPlayerId = targetPersId_;
            DataStorage.otherPlayerName = targetName_;
            GameStateSwitcher.LoadGameStateAsync(GameStateType.OtherPlayerIsland);
        }

        public void SetPopUpMessage(string message)
        {
            SetPopUpMessage(message, Color.white);
        }

        /// <summary>
        /// Shows the message in the HUD's pop-up; before the HUD exists it is only logged.
        /// </summary>
        public void SetPopUpMessage(string message, Color color)
        {
            Log.Info("PopUp: {0}", message);
            if (UIPopUp != null)
            {
                UIPopUp.Show(message, color);
            }
        }

        /// <summary>
        /// Shows the sprite of the items atlas with the given name, an artikul id.
        /// </summary>
        public void SetIconSprite(UISprite sprite, string name)
        {
            sprite.atlas = Atlas;
            sprite.spriteName = name;
        }

        /// <summary>
        /// The on-screen movement controls show on touch screens only.
        /// </summary>
        public void SetControlSpriteAlpha()
        {
            float alpha = CompileConstants.MOBILE ? 1f : 0f;
            UiRoot.LeftController.alpha = alpha;
            UiRoot.RightController.alpha = alpha;
        }
    }
}
