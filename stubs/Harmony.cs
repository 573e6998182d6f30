// Stand-in for HarmonyX's Harmony.CreateAndPatchAll(Assembly, string), which patches every [HarmonyPatch] target of a patch method; Lib.Harmony does the patching.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyX
{
	extension(Harmony)
	{
		public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
		{
			var harmony = new Harmony(harmonyInstanceId);
			foreach (var method in assembly.GetTypes().Where(t => t.IsDefined(typeof(HarmonyPatch))).SelectMany(AccessTools.GetDeclaredMethods))
			foreach (var target in method.GetCustomAttributes<HarmonyPatch>())
			{
				var patch = new HarmonyMethod(method);
				harmony.Patch(AccessTools.Method(target.info.declaringType, target.info.methodName),
					method.IsDefined(typeof(HarmonyPrefix)) ? patch : null,
					method.IsDefined(typeof(HarmonyPostfix)) ? patch : null,
					finalizer: method.IsDefined(typeof(HarmonyFinalizer)) ? patch : null);
			}
			return harmony;
		}
	}
}
