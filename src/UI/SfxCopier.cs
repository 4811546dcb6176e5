using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Brimevel.TabSecret.UI
{
    internal static class SfxCopier
    {
        // Copia a configuração de ButtonSfx (campos públicos: áudio, volume) do
        // modelo para o GameObject clonado, criando o componente se faltar.
        public static void Copy(GameObject from, GameObject to)
        {
            if (from == null || to == null) return;

            var source = from.GetComponent<ButtonSfx>();
            if (source == null) return;

            var target = to.GetComponent<ButtonSfx>();
            if (target == null) target = to.AddComponent<ButtonSfx>();

            // Only public instance fields are copied. Reference-type values end up shared between
            // source and target.
            foreach (var field in typeof(ButtonSfx).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(target, field.GetValue(source));
            }
        }
    }

    // MonoBehaviour que agenda uma reconstrução do menu depois de um tempo
    // real, numa corrotina; um novo pedido substitui o pendente.
    internal sealed class UiRunner : MonoBehaviour
    {
        Coroutine _pending;

        public void ScheduleRebuild(float delaySeconds)
        {
            // A new request cancels the pending one, so a burst of requests becomes one rebuild
            // after the last delay.
            if (_pending != null) StopCoroutine(_pending);
            _pending = StartCoroutine(RebuildAfter(delaySeconds));
        }

        System.Collections.IEnumerator RebuildAfter(float delaySeconds)
        {
            // Real time is used so the wait still ends when timeScale is 0.
            yield return new WaitForSecondsRealtime(delaySeconds);
            // Cleared before the rebuild, so a request made during it is not stopped by mistake.
            _pending = null;

            CraftMenuController.RequestRebuild();
        }
    }
}
