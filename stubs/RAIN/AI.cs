// Stand-in for RAIN's AI (RAIN.Core): the body, memory, mind, motor, animator and custom elements of one agent.
using System.Collections.Generic;
using RAIN.Animation;
using RAIN.Memory;
using RAIN.Minds;
using RAIN.Motion;
using UnityEngine;

namespace RAIN.Core
{
    /// <summary>
    /// The agent. Its parts are serialized fields of serializable types, so that an AI prefab's
    /// copy (Instantiate) gets copies of its mind, motor, animator and custom elements.
    /// </summary>
    [System.Serializable]
    public class AI
    {
        [SerializeField] GameObject _body;
        [SerializeField] RAINMind _mind;
        [SerializeField] RAINMotor _motor;
        [SerializeField] RAINAnimator _animator;
        [SerializeField] List<CustomAIElement> _customElements = new List<CustomAIElement>();

        public bool IsActive = true;
        public RAINMemory WorkingMemory = new BasicMemory();
        public Kinematic Kinematic = new Kinematic();

        public AI()
        {
            Mind = new BasicMind();
            Motor = new BasicMotor();
            Animator = new BasicAnimator();
        }

        /// <summary>The agent's body; setting it initialises the parts that read the body.</summary>
        public GameObject Body
        {
            get { return _body; }
            set
            {
                _body = value;
                if (_body == null) return;
                Kinematic.Position = _body.transform.position;
                if (_motor != null) _motor.BodyInit();
                if (_animator != null) _animator.BodyInit();
            }
        }

        public RAINMind Mind { get { return _mind; } set { _mind = value; if (value != null) value.AI = this; } }
        public RAINMotor Motor { get { return _motor; } set { _motor = value; if (value != null) value.AI = this; } }
        public RAINAnimator Animator { get { return _animator; } set { _animator = value; if (value != null) value.AI = this; } }

        public T GetCustomElement<T>() where T : CustomAIElement
        {
            foreach (CustomAIElement e in _customElements)
                if (e is T) return (T)e;
            return null;
        }

        /// <summary>Stand-in API: what the inspector does when an element is added to the AI.</summary>
        public void AddCustomElement(CustomAIElement element)
        {
            element.AI = this;
            _customElements.Add(element);
        }

        /// <summary>Points the parts back at this AI (after a copy).</summary>
        internal void Rewire()
        {
            Mind = _mind;
            Motor = _motor;
            Animator = _animator;
            foreach (CustomAIElement e in _customElements) e.AI = this;
        }

        /// <summary>One frame of thinking: the mind runs its behaviour.</summary>
        internal void Think()
        {
            if (_mind != null) _mind.Think();
        }

        /// <summary>End of a frame: the motor and animator apply what was decided.</summary>
        internal void Act()
        {
            if (_motor != null) _motor.ApplyMotionTransforms();
            if (_animator != null) _animator.UpdateAnimation();
        }
    }

    [System.Serializable]
    public class CustomAIElement
    {
        public AI AI { get; internal set; }
    }

    /// <summary>The component that carries an AI and runs it in the frame loop.</summary>
    public class AIRig : MonoBehaviour
    {
        public AI AI = new AI();

        void Awake()
        {
            AI.Rewire();
            // Setting the body (the copied one, or by default the rig's parent) initialises the parts.
            AI.Body = AI.Body != null ? AI.Body : transform.parent != null ? transform.parent.gameObject : gameObject;
        }

        void Update()
        {
            if (AI.IsActive && AI.Body != null) AI.Think();
        }

        void LateUpdate()
        {
            if (AI.IsActive && AI.Body != null) AI.Act();
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RAINElementAttribute : System.Attribute
    {
        public RAINElementAttribute(string elementName) { ElementName = elementName; }
        public string ElementName { get; private set; }
    }
}
