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
}
