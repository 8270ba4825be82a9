/*
 * Shows a lore entry's localized title and text, with either a still image or a loaded 3D model
 * that the player can spin by dragging. The parameters given at setup choose the entry, and
 * activation rebuilds the preview only when that entry has changed. The game is paused while the
 * menu is open.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Utils;
using TalviNix.UI;
using TalviNix.Inventory;
using TalviNix.Game;

namespace TalviNix
{

    public class LoreMenu : SimpleMenu<LoreMenu>, IPointerDragUser
    {
        [System.Serializable]
        public class LoreMenuParameters : MenuParameters
        {
            public LoreInfo loreInfo;
        }

        [Header("References")]

        public LocalizedText localizedLoreTitle;
        public LocalizedText localizedLoreText;
        public Transform previewRoot;
        public Image previewImage;
        public GameObject modelPreviewParent, imagePreviewParent, geometryDisplayPrefab;

        [Space]
        public RectTransform loadingParent;

        private LoreInfo _loreInfo;
        private bool _dirtyData;
        private GeometryDisplay _geometryDisplayInstance;


        public override void OnSetup(MenuParameters parameters)
        {
            base.OnSetup(parameters);
            // Marks the preview for rebuild only when a different entry arrives, so reopening the
            // same lore keeps the existing model.
            if (_loreInfo != ((LoreMenuParameters)parameters).loreInfo)
                _dirtyData = true;
            _loreInfo = ((LoreMenuParameters)parameters).loreInfo;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            if (_geometryDisplayInstance == null)
            {
                // Created once, far above the scene at y 2000, and reused afterwards. previewRoot
                // is pointed at the instance's geometry root, so models and drag rotation use it.
                var instanceObj = Instantiate(geometryDisplayPrefab, Vector3.up * 2000f, Quaternion.identity);
                _geometryDisplayInstance = instanceObj.GetComponent<GeometryDisplay>();
                previewRoot = _geometryDisplayInstance.geometryRoot;
            }

            _geometryDisplayInstance.gameObject.SetActive(true);

            if (_dirtyData)
                _UpdateLoreData();

            GameStateManager.Instance.IsPaused = true; //ensures global timeScale = 0
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _geometryDisplayInstance.gameObject.SetActive(false);

            GameStateManager.Instance.IsPaused = false; //ensures global timeScale = 1
        }

        private void _UpdateLoreData()
        {
            for (int i = 0; i < previewRoot.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so childCount does not change
                // during this loop and every old preview child is removed.
                Destroy(previewRoot.GetChild(i).gameObject);
            }

            // Uses Unity object truthiness: a null or destroyed entry blanks both texts and leaves
            // the preview panels as they are.
            if (!_loreInfo)
            {
                localizedLoreTitle.SetLocalizedId(string.Empty);
                localizedLoreText.SetLocalizedId(string.Empty);
                return;
            }

            localizedLoreText.SetLocalizedId(_loreInfo.localizedDescription);
            localizedLoreTitle.SetLocalizedId(_loreInfo.localizedName);

            if (_loreInfo.previewItem.IsEmpty)
            {
                modelPreviewParent.SetActive(false);
                // Entries without a preview model show their first graphic, so graphics must hold
                // at least one sprite.
                previewImage.sprite = _loreInfo.graphics[0];
                imagePreviewParent.SetActive(true);
            }
            else
            {
                modelPreviewParent.SetActive(true);
                imagePreviewParent.SetActive(false);

                // The loading indicator appears only when the model still has to load. The load
                // callback hides it after placing the model under previewRoot.
                loadingParent.gameObject.SetActive(!_loreInfo.previewItem.IsLoaded);

                _loreInfo.previewItem.Load(obj =>
                {
                    Instantiate(obj as GameObject, previewRoot).transform.Defaults();
                    loadingParent.gameObject.SetActive(false);
                }, typeof(GameObject));
            }
        }

        public void SetDragInput(Vector2 drag)
        {
            // Horizontal drag turns the preview around its own vertical axis, in the opposite
            // direction to the drag.
            previewRoot.Rotate(0, -drag.x, 0, Space.Self);
        }

    }
}
