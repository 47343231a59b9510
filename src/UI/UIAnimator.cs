using System;
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays the states of the object's Animator, and can report when a state's clip has ended.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class UIAnimator : BaseBehaviour
    {
        private Coroutine m_finishedCoroutine;

        private Animator Animator => GetComponent<Animator>();

        public void PlayAnimation(string animationName)
        {
            PlayAnimation(animationName, null, 0f);
        }

        /// <summary>
        /// onFinished runs when the clip ends at the speed in force while it plays, unless another
        /// state is played or the animator is stopped first.
        /// </summary>
        public void PlayAnimation(string animationName, Action onFinished, float normalizedTime)
        {
            StopFinishedCoroutine();
            Animator.enabled = true;
            Animator.Play(animationName, -1, normalizedTime);
            if (onFinished != null)
            {
                m_finishedCoroutine = StartCoroutine(WaitForEnd(animationName, onFinished));
            }
        }

        public void SetAnimatorSpeed(float speed)
        {
            Animator.speed = speed;
        }

        public void StopAnimator()
        {
            StopFinishedCoroutine();
            Animator.enabled = false;
        }

        private void StopFinishedCoroutine()
        {
            if (m_finishedCoroutine != null)
            {
                StopCoroutine(m_finishedCoroutine);
                m_finishedCoroutine = null;
            }
        }

        private IEnumerator WaitForEnd(string animationName, Action onFinished)
        {
            AnimatorStateInfo state;
            do
            {
                yield return null;
                state = Animator.GetCurrentAnimatorStateInfo(0);
            }
            while (state.IsName(animationName) && state.normalizedTime < 1f);
            m_finishedCoroutine = null;
            if (state.IsName(animationName))
            {
                onFinished();
            }
        }
    }
}
