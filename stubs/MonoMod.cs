// Stand-in for MonoMod's IL cursor (MonoMod.Cil), carried out over Harmony's CodeInstruction: an
// IL hook runs as a Harmony transpiler on the game method's instructions.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using CecilOpCode = Mono.Cecil.Cil.OpCode;

namespace MonoMod.Cil
{
	/// <summary>
	/// Lacks MonoMod's AfterLabel move. Here MoveAfterLabels sets that mode until the next
	/// GotoNext.
	/// </summary>
	public enum MoveType { Before, After }

	public class ILContext
	{
		public delegate void Manipulator(ILContext il);
		private static readonly Dictionary<string, OpCode> opCodes = typeof(OpCodes).GetFields().Select(field => (OpCode)field.GetValue(null)).ToDictionary(opcode => opcode.Name);
		private static readonly Dictionary<MethodBase, Manipulator> manipulators = new();
		private static readonly Harmony harmony = new("MonoMod.Cil");
		public List<CodeInstruction> Instrs;
		public ILGenerator IL;

		public ILContext(IEnumerable<CodeInstruction> instrs, ILGenerator il)
		{
			Instrs = instrs.ToList();
			IL = il;
			foreach (var instr in Instrs.Where(instr => instr.opcode.OperandType == OperandType.ShortInlineBrTarget))
				instr.opcode = opCodes[instr.opcode.Name[..^2]];
		}

		internal static OpCode ToReflection(CecilOpCode opcode) => opCodes[opcode.Name];

		internal static void Patch(MethodBase method, Manipulator manipulator)
		{
			// A second IL hook on the same method throws here, as the dictionary holds one
			// manipulator per method, while MonoMod allows several.
			manipulators.Add(method, manipulator);
			harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILContext).GetMethod(nameof(Transpiler), BindingFlags.NonPublic | BindingFlags.Static)));
		}

		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
		{
			var context = new ILContext(instructions, generator);
			manipulators[original](context);
			return context.Instrs;
		}
	}

	public class ILCursor
	{
		public ILContext Context;
		public int Index;
		private bool afterLabels;
		public ILCursor(ILContext context) => Context = context;
		public CodeInstruction Next => Index < Context.Instrs.Count ? Context.Instrs[Index] : null;

		public ILCursor GotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
		{
			afterLabels = false;
			for (int i = Index; i + predicates.Length <= Context.Instrs.Count; i++)
				if (Enumerable.Range(0, predicates.Length).All(j => predicates[j](Context.Instrs[i + j])))
				{
					Index = moveType == MoveType.After ? i + predicates.Length : i;
					return this;
				}
			throw new KeyNotFoundException("No instructions match the predicates after index " + Index);
		}

		public ILCursor Emit(CecilOpCode opcode, object operand = null) => Insert(new CodeInstruction(ILContext.ToReflection(opcode), operand));
		public ILCursor EmitDelegate<T>(T closure) where T : Delegate => Insert(CodeInstruction.CallClosure(closure));
		/// <summary>
		/// Gives a System.Reflection.Emit label, where MonoMod's cursor gives its own ILLabel.
		/// </summary>
		public Label DefineLabel() => Context.IL.DefineLabel();
		public void MarkLabel(Label label) => Next.labels.Add(label);
		public void MoveAfterLabels() => afterLabels = true;

		public ILCursor Remove()
		{
			var labels = Next.labels;
			Context.Instrs.RemoveAt(Index);
			Next?.labels.AddRange(labels);
			return this;
		}

		private ILCursor Insert(CodeInstruction instr)
		{
			if (afterLabels && Next != null)
			{
				instr.labels.AddRange(Next.labels);
				Next.labels.Clear();
			}
			Context.Instrs.Insert(Index++, instr);
			return this;
		}
	}

	public static class ILPatternMatchingExt
	{
		private static bool Is<T>(CodeInstruction instr, OpCode opcode, string name) => instr.opcode == opcode && instr.operand is MemberInfo member && member.DeclaringType == typeof(T) && member.Name == name;
		public static bool Match(this CodeInstruction instr, CecilOpCode opcode) => instr.opcode == ILContext.ToReflection(opcode);
		public static bool MatchLdarg(this CodeInstruction instr, int index) => instr.IsLdarg(index);
		public static bool MatchLdcI4(this CodeInstruction instr, int value) => instr.LoadsConstant(value);
		public static bool MatchLdfld<T>(this CodeInstruction instr, string name) => Is<T>(instr, OpCodes.Ldfld, name);
		public static bool MatchStfld<T>(this CodeInstruction instr, string name) => Is<T>(instr, OpCodes.Stfld, name);
		public static bool MatchLdsfld<T>(this CodeInstruction instr, string name) => Is<T>(instr, OpCodes.Ldsfld, name);
		public static bool MatchNewobj<T>(this CodeInstruction instr) => Is<T>(instr, OpCodes.Newobj, ".ctor");
		public static bool MatchCall<T>(this CodeInstruction instr, string name) => Is<T>(instr, OpCodes.Call, name);
	}
}
