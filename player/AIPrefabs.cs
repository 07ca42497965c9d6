// The AI prefabs of the first scene's AI cache, as the engine's assets hold them: for customers and
// staff, an object whose child carries an AIRig. The rig's AI has the game's custom element
// (CustomerAIModel / StaffAIModel), the game's motor and animator, and a mind whose behaviour tree
// runs the game's own actions in the order that its modules imply. The trees are engine assets,
// not written in the first commit: besides the game's actions they hold the AI library's plain
// nodes (sequence, selector, repeat, move, wait), which are written here as the tree's parts.
using System.Collections.Generic;
using Pathfinding;
using RAIN.Action;
using RAIN.Animation;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Minds;
using RAIN.Motion;
using RAIN.Representation;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public static class AIPrefabs
    {
        /// <summary>The shop simulation's parts of the first scene: the AI cache and the boutique's pathfinder.</summary>
        public static void Build()
        {
            BuildAICache();
            BuildPathfinder();
        }

        /// <summary>
        /// The boutique's pathfinder (the shop prefab's AstarPath): a grid graph over the
        /// boutique's squares and the three rows in front of it, laid out and scanned as the
        /// shop controller lays out its graph.
        /// </summary>
        public static AstarPath BuildPathfinder()
        {
            var squares = Object.FindObjectOfType<BaseGridSystem>().OccupiedMatrix;
            var astar = new GameObject("Pathfinder").AddComponent<AstarPath>();
            astar.astarData.Awake();
            GridGraph graph = astar.astarData.gridGraph;
            graph.nodeSize = 1f;
            graph.Width = squares.RowCount;
            graph.Depth = squares.ColumnCount + 3;
            graph.center = new Vector3(squares.RowCount / 2f, 0f, (squares.ColumnCount + 3) / 2f - 3f);
            graph.UpdateSizeFromWidthDepth();
            astar.Scan();
            return astar;
        }

        /// <summary>
        /// The scene's AI cache (tagged AICache), which the characters read their AI prefab from
        /// by name. The prefabs are kept under an inactive holder, so they never run themselves.
        /// </summary>
        public static GameObject BuildAICache()
        {
            var cache = new GameObject("AICache");
            cache.SetActive(false);
            cache.tag = "AICache";
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            holder.transform.parent = cache.transform;
            var prefabs = new List<GameObject>();
            foreach (bool mecanim in new[] { false, true })
            {
                prefabs.Add(Prefab("ShoppingDogAI" + (mecanim ? "2" : ""), new CustomerAIModel(), CustomerTree(), mecanim, holder));
                prefabs.Add(Prefab("StaffAI" + (mecanim ? "2" : ""), new StaffAIModel(), StaffTree(), mecanim, holder));
            }
            cache.AddComponent<AICacheComponent>().AIPrefabs = prefabs.ToArray();
            cache.SetActive(true);
            return cache;
        }

        /// <summary>
        /// The prefab: its root goes under the character (with the path component the character
        /// clears at start and the seeker the moves ask for paths), the rig on a child.
        /// </summary>
        static GameObject Prefab(string name, CharacterAIModel model, BTNode tree, bool mecanim, GameObject holder)
        {
            var root = new GameObject(name);
            root.transform.parent = holder.transform;
            root.AddComponent<AstarAIPath>();
            root.AddComponent<Seeker>();
            var rigObject = new GameObject("AI");
            rigObject.transform.parent = root.transform;
            AI ai = rigObject.AddComponent<AIRig>().AI;
            ai.IsActive = false;
            var treeAsset = ScriptableObject.CreateInstance<BTAsset>();
            treeAsset.name = name;
            treeAsset.Root = tree;
            ai.Mind = new BasicMind { BehaviorTree = treeAsset };
            ai.Motor = new CharacterMotor();
            if (mecanim)
                ai.Animator = new ZENRILIAMecanimAnimator();
            else
            {
                var animator = new CharacterAnimator();
                foreach (string state in new[] { "Idle", "Walk" })
                    animator.AnimationStates.Add(new BasicAnimatorState { stateName = state, clipName = state });
                ai.Animator = animator;
            }
            ai.AddCustomElement(model);
            return root;
        }

        /// <summary>
        /// The customer: initialised once, walks in, then chooses a behaviour again each time the
        /// last one ends. Examine: to the closest interesting furniture's free spot (while it is
        /// not emptied), mark it seen, pick its product up when it is worth it (a furniture that
        /// cannot be queued for or reached is marked seen too). Try: to a trying furniture's spot, try on.
        /// Pay: to a register's spot, ask for staff, wait to be served, pay (the cart is emptied
        /// when that takes too long). Visit: to the next furniture to visit (none: the customer
        /// leaves). Exit: put everything down, walk out, despawn.
        /// </summary>
        static BTNode CustomerTree()
        {
            return Seq(null,
                new InitialiseCustomerAction(),
                new Move("entrance_position"),
                new Repeat(Decide(new SelectNextCustomerBehaviour(),
                    Seq("EXAMINE",
                        new DeoccupySquare(),
                        new GetInterestingFurnitureAction(),
                        Sel(Decide(new IfTargetFurnitureQueueable(),
                                new QueueGetFurnitureSpotAction(),
                                Decide(new WhileTargetFurnitureNotEmpty(),
                                    new Move(),
                                    new MarkTargetFurnitureUninterestingAction(),
                                    Decide(new WhileShouldPickUpAsset(),
                                        new AnimatePickUpAction(),
                                        new PickUpInterestingAsset()))),
                            new MarkTargetFurnitureUninterestingAction())),
                    Seq("TRY",
                        new DeoccupySquare(),
                        new GetFittingRoomAction(),
                        Sel(Decide(new IfTargetFurnitureQueueable(),
                                new QueueGetFurnitureSpotAction(),
                                new Move(),
                                new AnimateTryingAction(),
                                new TryOnAssetAction()),
                            new Wait(1f)),
                        new DeoccupySquare()),
                    Sel("PAY",
                        Decide(new SequencerWithTimeout { TimeOut = new Expression("60") },
                            new DeoccupySquare(),
                            new GetRandomCashRegisterAction(),
                            new QueueGetFurnitureSpotAction(),
                            new Move(),
                            new RequestStaffAtRegisterAction(),
                            new CheckStaffAtRegisterAction(),
                            new PayForAssetsAction(),
                            new AnimatePayAction(),
                            new DeoccupySquare()),
                        Seq(null,
                            new LeaveQueueAction(),
                            new DeoccupySquare(),
                            new EmptyShoppingCartAction())),
                    Seq("VISIT",
                        new DeoccupySquare(),
                        new GetNextFurnitureAction(),
                        new Move(),
                        new VisitNextFurnitureAction()),
                    Seq("EXIT",
                        new DeoccupySquare(),
                        new LeaveQueueAction(),
                        new ClearCarriedAssetAction(),
                        new UnequipAllAssetAnimationsAction(),
                        new Move("exit_position"),
                        new DespawnAction()))));
        }

        /// <summary>
        /// The staff member: with a task, to the handled furniture's closest spot (in its queue),
        /// start the task, play its animation, report success (or failure when any step fails).
        /// Back from a register, wait there for the next task; otherwise stroll to free squares.
        /// </summary>
        static BTNode StaffTree()
        {
            return Seq(null,
                new InitialiseStaffAction(),
                new Repeat(Decide(new SelectNextStaffBehaviour(),
                    Sel("HANDLE",
                        Seq(null,
                            new GetFurnitureToHandleAction(),
                            new QueueGetClosestFurnitureSpotAction(),
                            new Move(),
                            new HandleFurnitureAction(),
                            new AnimateHandleAction(),
                            new HandleSuccessAction()),
                        new HandleFailedAction()),
                    Named("REGISTER", Decide(new WhileNoFurnitureToHandle(), new Wait(1f))),
                    Named("IDLE", Decide(new WhileNoFurnitureToHandle(),
                        new GetRandomLocationAction(),
                        new Move(),
                        new Wait(2f))))));
        }

        static RAINAction Named(string name, RAINAction node)
        {
            node.ActionName = name;
            return node;
        }

        static RAINDecision Decide(RAINDecision decision, params BTNode[] children)
        {
            foreach (BTNode child in children) decision.AddChild(child);
            return decision;
        }

        static RAINAction Seq(string name, params BTNode[] children) { return Named(name, Decide(new Sequence(), children)); }
        static RAINAction Sel(string name, params BTNode[] children) { return Named(name, Decide(new Selector(), children)); }
        static RAINAction Sel(params BTNode[] children) { return Sel(null, children); }

        /// <summary>The tree's sequence: its children in order, resumed where one is running; fails at the first failure.</summary>
        class Sequence : RAINDecision
        {
            int _current;
            public override void Start(AI ai) { _current = 0; }
            public override ActionResult Execute(AI ai)
            {
                for (; _current < _children.Count; _current++)
                {
                    ActionResult result = _children[_current].Run(ai);
                    if (result != ActionResult.SUCCESS) return result;
                }
                return ActionResult.SUCCESS;
            }
        }

        /// <summary>The tree's selector: its children in order until one does not fail.</summary>
        class Selector : RAINDecision
        {
            int _current;
            public override void Start(AI ai) { _current = 0; }
            public override ActionResult Execute(AI ai)
            {
                for (; _current < _children.Count; _current++)
                {
                    ActionResult result = _children[_current].Run(ai);
                    if (result != ActionResult.FAILURE) return result;
                }
                return ActionResult.FAILURE;
            }
        }

        /// <summary>The tree's repeat: runs its child again each time it ends, for as long as the agent lives.</summary>
        class Repeat : RAINDecision
        {
            public Repeat(BTNode child) { AddChild(child); }
            public override ActionResult Execute(AI ai)
            {
                _children[0].Run(ai);
                return ActionResult.RUNNING;
            }
        }

        /// <summary>The tree's timer: running for the given seconds.</summary>
        class Wait : RAINAction
        {
            readonly float _seconds;
            float _end;
            public Wait(float seconds) { _seconds = seconds; }
            public override void Start(AI ai) { _end = Time.time + _seconds; }
            public override ActionResult Execute(AI ai) { return Time.time >= _end ? ActionResult.SUCCESS : ActionResult.RUNNING; }
        }

        /// <summary>
        /// The tree's move: walks the body to the memory's target (an object, a transform or a
        /// position) along the path the scene's pathfinder finds on the boutique grid (straight
        /// when there is none), then turns it to the memory's face target.
        /// </summary>
        class Move : RAINAction
        {
            const float Speed = 1.2f;
            const float CloseEnough = 0.05f;
            readonly string _target;
            List<Vector3> _path;
            AstarAIPath _pathTarget;

            public Move(string target = "move_target") { _target = target; }

            public override void Start(AI ai)
            {
                _path = new List<Vector3>();
                Vector3? target = Target(ai);
                if (target == null) return;
                Vector3 from = ai.Body.transform.position;
                var seeker = ai.Body.GetComponentInChildren<Seeker>();
                Path path = AstarPath.active != null && seeker != null ? seeker.StartPath(from, target.Value) : null;
                if (path != null && !path.error) _path.AddRange(path.vectorPath);
                if (_path.Count > 0) _path.RemoveAt(0);
                if (_path.Count == 0) _path.Add(target.Value);
                _pathTarget = ai.Body.GetComponentInChildren<AstarAIPath>();
                if (_pathTarget != null) _pathTarget.TargetPosition = target.Value;
            }

            public override ActionResult Execute(AI ai)
            {
                Vector3? target = Target(ai);
                if (target == null) return ActionResult.FAILURE;
                // A moving target (a spot of furniture) is followed to where it is now.
                _path[_path.Count - 1] = target.Value;
                Transform body = ai.Body.transform;
                float step = Speed * Time.deltaTime;
                while (true)
                {
                    Vector3 to = new Vector3(_path[0].x, body.position.y, _path[0].z);
                    float distance = Vector3.Distance(body.position, to);
                    if (distance > CloseEnough) body.rotation = Quaternion.LookRotation(to - body.position);
                    if (distance > step) { body.position += (to - body.position) / distance * step; return ActionResult.RUNNING; }
                    body.position = to;
                    step -= distance;
                    if (_path.Count == 1) break;
                    _path.RemoveAt(0);
                }
                object face = ai.WorkingMemory.GetItem<object>("face_target");
                if (face is Vector3 f && _target == "move_target")
                {
                    Vector3 look = new Vector3(f.x, body.position.y, f.z) - body.position;
                    if (look.sqrMagnitude > 0f) body.rotation = Quaternion.LookRotation(look);
                }
                return ActionResult.SUCCESS;
            }

            public override void Stop(AI ai)
            {
                if (_pathTarget != null) _pathTarget.TargetPosition = null;
            }

            Vector3? Target(AI ai)
            {
                object target = ai.WorkingMemory.GetItem<object>(_target);
                if (target is GameObject go) return go ? go.transform.position : (Vector3?)null;
                if (target is Transform t) return t ? t.position : (Vector3?)null;
                if (target is Vector3 v) return v;
                return null;
            }
        }
    }
}
