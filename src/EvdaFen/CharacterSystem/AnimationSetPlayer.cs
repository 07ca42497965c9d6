/*
 * Plays a series of animation sets on a character. Each set comes from an enumerator, and its body
 * and face animations come from a dictionary of preloaded loaders keyed by animation id. Play
 * starts a chain that keeps itself going: each finished body animation calls PlayCallback, which
 * moves the enumerator on and applies the next set. The chain ends when the enumerator runs out,
 * when Stop is called or when the character's game object is inactive. Current holds the last
 * applied ids, and a body or face animation is applied again when its id differs or ForcePlay is
 * set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvdaFen.Diagnostics;
using EvdaFen.Solvavo;

namespace EvdaFen.CharacterSystem
{
    public class AnimationSetPlayer
    {
        private Character character;
        /// <summary>
        /// Shared by the whole playback, and each PlayCallback call moves it on by one set. It is
        /// not reset here, so once it is finished a later Play reaches Stop straight away.
        /// </summary>
        private IEnumerator<AnimationSet> enumerator;
        /// <summary>
        /// Looked up with the body and face ids of each set, so every id an enumerated set uses
        /// must be a key here or the indexer throws when that set is applied.
        /// </summary>
        private IDictionary<int, SolvavoLoader> efas;

        public event Action OnBeforePlayNext;
        public event Action OnAfterPlayNext;

        private bool isPlaying;

        public bool IsPlaying 
        { 
            get
            {
                return isPlaying;
            }

            // Any change of value, whether starting or stopping, sets ForcePlay. After that, the
            // next set reapplies both body and face animations even if their ids match Current.
            private set
            {
                if (isPlaying != value)
                {
                    ForcePlay = true;
                }
                isPlaying  = value;
            }
        }

        public AnimationSet Current { get; private set; }

        public AnimationSetPlayer(
            Character character, 
            IEnumerator<AnimationSet> animationSetEnumerator, 
            IDictionary<int, SolvavoLoader> preloadedAnimationEfas)
        {
            this.character = character;
            this.enumerator = animationSetEnumerator;
            this.efas = preloadedAnimationEfas;
            this.IsPlaying = false;
            // Begins with a fresh set so the first PlayCallback has ids to compare the first
            // enumerated set against.
            this.Current = new AnimationSet();
        }

        public void Play()
        {
            // A second Play while running is ignored, so no second callback chain is started
            // alongside the first.
            if (IsPlaying == true)
            {
                return;
            }

            PlayNext();
        }

        private void PlayNext()
        {
            IsPlaying = true;
            // A null event list marks the start of the chain; PlayCallback never reads its
            // argument.
            PlayCallback(null);
        }

        bool ForcePlay;

        private void PlayCallback(IEnumerable<AnimationEvent> evts)
        {
            // An inactive character turns playback off here, before anything is applied, so
            // nothing more is played on it.
            if(character.gameObject.activeSelf == false)
            {
                this.IsPlaying = false;
            }

            if (IsPlaying == false)
            {
                return;
            }

            if (enumerator.MoveNext())
            {
                if(OnBeforePlayNext != null)
                {
                    OnBeforePlayNext();
                }

                var next = enumerator.Current;

                // Only this body branch registers PlayCallback, so the body animation's end is
                // what schedules the next set.
                if(Current.BodyAnimationId != next.BodyAnimationId || ForcePlay)
                {
                    Current.BodyAnimationId = next.BodyAnimationId;
                    character.ApplyAnimationWithSingleCallback(
                            solvavo: efas[Current.BodyAnimationId], 
                            layers: Character.AnimLayers.ExceptHead, 
                            callback: PlayCallback);
                }

                if (Current.FaceAnimationId != next.FaceAnimationId || ForcePlay)
                {
                    Current.FaceAnimationId = next.FaceAnimationId;
                    character.ApplyAnimationWithSingleCallback(
                            solvavo: efas[Current.FaceAnimationId], 
                            layers: Character.AnimLayers.Head, 
                            callback: (evts2) => {});
                }

                if (OnAfterPlayNext != null)
                {
                    OnAfterPlayNext();
                }
            }
            else
            {
                // End of the sequence: only the flag is cleared, and the animations already
                // applied keep running.
                Stop();
            }
        }

        private void LoopBodyAnimationCallback(IEnumerable<AnimationEvent> evts)
        {
            Animation anim = character.GetComponent<Animation>();
            AnimationFSM fsm = null;
            float timeStart = 0.0f;
            SolvavoLoader idleSolvavo = this.character.idle;

            foreach (AnimationEvent e in evts)
            {
                fsm = (AnimationFSM)e.objectReferenceParameter;

                if (fsm.theObject == idleSolvavo)
                {
                    // This assumption is based on idle emote animation's
                    // body animation clips are always started at 0f.
                    anim[Character.GetAnimationClipName(idleSolvavo, Character.AnimLayers.LowerBody)].time = timeStart;
                    anim[Character.GetAnimationClipName(idleSolvavo, Character.AnimLayers.UpperBody)].time = timeStart;
                    anim[Character.GetAnimationClipName(idleSolvavo, Character.AnimLayers.RightArm)].time  = timeStart;
                    anim[Character.GetAnimationClipName(idleSolvavo, Character.AnimLayers.LeftArm)].time   = timeStart;
                }

                e.animationState.time = timeStart;
            }
        }

        private void LoopHeadAnimationCallback(IEnumerable<AnimationEvent> evts)
        {
            Animation anim = character.GetComponent<Animation>();
            AnimationFSM fsm = null;
            float timeStart = 0.0f;
            SolvavoLoader idleSolvavo = this.character.idle;

            foreach (AnimationEvent e in evts)
            {
                fsm = (AnimationFSM)e.objectReferenceParameter;

                if (fsm.theObject == idleSolvavo)
                {
                    // This assumption is based on idle emote animation's
                    // head animation clips are always started at 0f.
                    anim[Character.GetAnimationClipName(idleSolvavo, Character.AnimLayers.Head)].time = timeStart;
                }

                e.animationState.time = timeStart;
            }

        }

        private void ReturnIdleCallback(IEnumerable<AnimationEvent> evts)
        {
            foreach (AnimationEvent e in evts)
            {
                character.ReturnIdleCallback(e);
            }
        }

        public void Stop()
        {
            // Only clears the flag. The next PlayCallback that arrives then returns without moving
            // the enumerator, which is how the chain ends.
            this.IsPlaying = false;
        }

    }
}
