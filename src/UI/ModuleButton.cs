/*
 * Drives one entry in the shipyard module list. It shows the module's icon, opens the module's
 * info popup on a tap and, when dragged over the build area, hands the module to ModuleUIHandler
 * while passing drag events up to its parent. A press records the pointer position; moving more
 * than 15 units from it marks a drag, and the click that follows is then ignored. While the
 * first-time flow is incomplete, a coroutine and Update use FlowData to highlight tutorial modules
 * and start drag hints.
 */
namespace UI
{
    using System.Collections;
    using System.Linq;
    using Extensions;
    using IO;
    using ShipBuilding.Modules;
    using UI.Labels;
    using UI.Popup;
    using Tutorial;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Zenject;

    public class ModuleButton : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler,
        IPointerDownHandler {
        [SerializeField]
        private Module m_modulePrefab ;

        [SerializeField]
        private Image m_iconImage;

        [SerializeField]
        private ModuleModificationLabel _modificationName;

        [SerializeField]
        private GameObject m_highlight;
    
        [Inject]
        private IInput _input;
        [Inject]
        private FirstTimeFlow _firstTimeFlow;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private ShipyardUI _shipyardUi;
        [Inject]
        private ModuleUIHandler _moduleUiHandler;
        [Inject]
        private BuildArea _buildArea;
        [Inject]
        private HelpModuleDrag _helper;
        [Inject]
        private PlayerMenu _playerMenu;
        [Inject]
        private TutorialManager _tutorialManager;
        
        /// <summary>
        /// Static, so all buttons share it; clicks are ignored while it is false, and each Start
        /// sets it back to true.
        /// </summary>
        public static bool Availability;
        
        private int _frameHack;
        private bool _isDrag;
        private bool _dragShown = false;
        private Ship _playerShip;
        private Vector3 _mouseStartDragPosition;

        private RectTransform _transform;
        private GameObject _parent;
        private FlowData _flowData;

        public string ModuleName
        {
            get { return this.m_modulePrefab.name; }
        }

        public string Modification
        {
            get { return this.m_modulePrefab.Modification; }
        }

        private FlowData FlowData
        {
            get { return this._firstTimeFlow.data; }
        }

        public Module GetModuleInstance() {
            // Unity's Instantiate changes the clone's name, so the prefab name is copied back onto
            // the instance.
            var it = Instantiate(this.m_modulePrefab);
            it.name = this.m_modulePrefab.name;
            return it;
        }

        public Module GetModulePrefab() {
            return this.m_modulePrefab;
        }

        public void SetModulePrefab(Module module) {
            this.m_modulePrefab = module;
            this.RefreshModule();
        }

        public void RefreshModule()
        {
            this._modificationName.SetModule(this.m_modulePrefab);
        }

        private void Awake()
        {   
            this._transform = this.GetComponent<RectTransform>();
        }

        private void OnEnable() 
        {
            // Tutorial hints run only while the first-time flow is incomplete, and Unity stops the
            // coroutine when the object is disabled.
            if( !this._firstTimeFlow.IsCompleted() )
            {
                StartCoroutine(this.UpdateCoroutine());
            }
        }

        void Start () {
            Availability = true;

            this.m_iconImage.sprite = this.m_modulePrefab.Icon;
            // Cached here because the drag handlers forward their events to it.
            this._parent = this._transform.parent.gameObject;
        }

        IEnumerator UpdateCoroutine()
        {
            // The ship is looked up after the first frame and then cached.
            yield return null;
            if(this._playerShip == null)
                this._playerShip = FindObjectOfType<Ship>();
            
            while (true)
            {
                // Drag hints start only when no hint drag is running and the mouse is not held.
                // During the first build they point modules in helpModuleDrag at the first
                // tutorial cell, and during the second build they point Ballistic1x2 at cell (1,
                // 2).
                if (!this._helper.IsDragging() && !this._input.GetMouseButton(0))
                {
                    if (this.FlowData.isFirstShipBuild && this.FlowData.helpModuleDrag.Contains(m_modulePrefab.name))
                    {
                        m_highlight.SetActive(true);
                        
                        var cell = this._playerShip.GetFirstTutorialPlacement();
                        if (cell != null)
                            this._helper.StartDrag(this._transform, cell.Transform);
                    }
                    else if (this.FlowData.isSecondShipBuild && this.m_modulePrefab.name == "Ballistic1x2")
                    {
                        this._helper.StartDrag(this._transform, this._playerShip.GetCellTransformAt(1, 2));
                    }
                }

                // The hold hint plays once per button, since _dragShown is never reset.
                if (!this._dragShown && this.FlowData.helpHoldDrag.Contains(m_modulePrefab.name))
                {
                    this._dragShown = true;
                    this._helper.ScaleAtPosition(this._transform);
                }
                yield return null;
            }
        }

        void Update() {
            // The icon is green for the module ModuleUIHandler reports as the last prefab, white
            // otherwise.
            if (this._moduleUiHandler.IsLastModulePrefab(this.m_modulePrefab))
            {
                this.m_iconImage.color = Color.green;
            }
            else
            { 
                this.m_iconImage.color = Color.white;
            }


            // While canUseModules exists, listed modules are highlighted every frame, along with
            // their slots in the shipyard.
            if (this.FlowData.canUseModules != null)
            {
                var willUse = this.FlowData.canUseModules.Contains(this.m_modulePrefab.name);
                m_highlight.SetActive(willUse);
                
                if(willUse)
                    this._shipyardUi.HighlightModuleSlots(this.m_modulePrefab);
            }
        }

        public void OnBeginDrag(PointerEventData e)
        {
            // Tells an enclosing scroll stopper that a button was pressed, then passes the drag
            // start to the parent hierarchy so the parent receives the drag too.
            var scrollRectStopper = this.GetComponentInParent<ModuleScrollRectStopper>();
            if( scrollRectStopper )
            {
                scrollRectStopper.ModuleButtonDown();
            }
        
            ExecuteEvents.ExecuteHierarchy(this._parent, e, ExecuteEvents.beginDragHandler);
        }

        public void OnEndDrag(PointerEventData e)
        {
            ExecuteEvents.ExecuteHierarchy(this._parent, e, ExecuteEvents.endDragHandler);
        }

        public void OnDrag(PointerEventData e)
        {
            // Moving more than 15 units from the press point counts as a drag, which suppresses
            // the click.
            if (Vector2.Distance(this._input.mousePosition, this._mouseStartDragPosition) > 15f) {
                this._isDrag = true;
            }

            // A module drag starts once the pointer is over the build area, unless one is already
            // running or the tutorial forces an info tap.
            if (!this._moduleUiHandler.IsDraggingModule && this._buildArea.IsOver && !this._firstTimeFlow.data.forceModuleInfoTap) {
                this._moduleUiHandler.ButtonDrag(this);
            }

            ExecuteEvents.ExecuteHierarchy(_parent, e, ExecuteEvents.dragHandler);

            if (this.FlowData.isSecondShipBuild && this.m_modulePrefab.name == "Ballistic1x2")
                this._helper.EndScalingSequence();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (this._isDrag || !Availability)
                return;
            
            var state = this._firstTimeFlow.GetCurrentState();
            // In Build2 and Build3 a tap ends the forced info step, hides its dialog and hint and
            // is tracked.
            if (state.EqualsAnyOf(FlowState.Build2, FlowState.Build3))
            {
                this._firstTimeFlow.data.forceModuleInfoTap = false;
                this._firstTimeFlow.HideDialog();
                this._helper.EndScalingSequence();
                BehaviourSingleton<TrackerManager>.Instance.SendTutorialModuleBuyShow(this.ModuleName);
            }

            // The info popup gets isReady only after both the first-time flow and UPTutorial are
            // completed.
            var isReady = this._firstTimeFlow.IsCompleted() && this._tutorialManager.IsTutorialCompleted("UPTutorial");
            this._popupManager.ShowSimpleModuleInfo(this.m_modulePrefab, isReady);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Each press resets the drag flag, so only movement after this press can block the
            // click.
            this._mouseStartDragPosition = this._input.mousePosition;
            this._isDrag = false;
        }
    }
}
