/*
 * Base for screens: Init stores the screen manager, the menu manager and the blackboard for
 * subclasses, and OnDestroy kills every DOTween tween that targets the screen's GameObject.
 */
using DG.Tweening;
using UnityEngine;

namespace AlvoRo {
    public class CommonScreen : MonoBehaviour {

        protected IScreenManager screenManager;
        protected IMenuManager menuManager;
        protected Blackboard blackboard;

        public virtual void Init (IScreenManager scrManager, IMenuManager mnManager, Blackboard board) {
            screenManager = scrManager;
            menuManager = mnManager;
            blackboard = board;
        }

        private void OnDestroy () {
            DOTween.Kill (gameObject);
        }
    }
}
