using UnityEngine;

namespace Brimevel.TabSecret.UI
{
    // MonoBehaviour que agenda uma reconstrução do menu depois de um tempo
    // real, numa corrotina; um novo pedido substitui o pendente.
    /// <summary>
    /// Retarde un rafraîchissement de l'interface de fabrication.
    ///
    /// Le jeu, après une manipulation d'inventaire, reconstruit les icônes de la liste ;
    /// un rafraîchissement fait dans la même frame ne verrait que les icônes d'avant.
    /// On attend le délai demandé, puis on refait l'état.
    /// </summary>
    internal sealed class UiRunner : MonoBehaviour
    {
        private Coroutine _pending;

        /// <summary>
        /// Only one rebuild is ever pending. Each call restarts the wait, so a burst of calls
        /// rebuilds once, delaySeconds after the last one.
        /// </summary>
        public void ScheduleRebuild(float delaySeconds)
        {
            if (_pending != null)
            {
                StopCoroutine(_pending);
            }
            _pending = StartCoroutine(RebuildAfter(delaySeconds));
        }

        private System.Collections.IEnumerator RebuildAfter(float delaySeconds)
        {
            // Realtime wait, so a changed time scale does not stretch the delay.
            yield return new WaitForSecondsRealtime(delaySeconds);
            // _pending is cleared before the rebuild, so a schedule made during RequestRebuild is
            // not cancelled by a stale handle.
            _pending = null;
            CraftMenuController.RequestRebuild();
        }
    }
}
