// Stand-in for the hook runtime's generated events. An On event's add wraps the chain so far: the
// newest hook runs first and its orig reaches the next, the last the game method's own body. An
// IL event's add rewrites the game method's IL through a Harmony transpiler.
using MonoMod.Cil;

namespace On
{
	public static class LanternMouse
	{
		public delegate void orig_Update(global::LanternMouse self, bool eu);
		public delegate void hook_Update(orig_Update orig, global::LanternMouse self, bool eu);
		public delegate void orig_Collide(global::LanternMouse self, PhysicalObject otherObject, int myChunk, int otherChunk);
		public delegate void hook_Collide(orig_Collide orig, global::LanternMouse self, PhysicalObject otherObject, int myChunk, int otherChunk);
		/// <summary>
		/// The game method's own body here only runs the AI's Update. The game's
		/// LanternMouse.Update also moves the body and handles its rope.
		/// </summary>
		internal static orig_Update update = (self, eu) => self.AI.Update();
		internal static orig_Collide collide = (self, otherObject, myChunk, otherChunk) => { };
		/// <summary>
		/// remove does nothing, so an added hook cannot be taken off, unlike MonoMod's generated
		/// events.
		/// </summary>
		public static event hook_Update Update { add { var next = update; update = (self, eu) => value(next, self, eu); } remove { } }
		public static event hook_Collide Collide { add { var next = collide; collide = (self, otherObject, myChunk, otherChunk) => value(next, self, otherObject, myChunk, otherChunk); } remove { } }
	}

	public static class StaticWorld
	{
		public delegate void orig_InitStaticWorld();
		public delegate void hook_InitStaticWorld(orig_InitStaticWorld orig);
		internal static orig_InitStaticWorld initStaticWorld = global::StaticWorld.OrigInitStaticWorld;
		public static event hook_InitStaticWorld InitStaticWorld { add { var next = initStaticWorld; initStaticWorld = () => value(next); } remove { } }
	}

	public static class MouseAI
	{
		public delegate AIModule orig_IUseARelationshipTracker_ModuleToTrackRelationship(global::MouseAI self, CreatureTemplate.Relationship relationship);
		public delegate AIModule hook_IUseARelationshipTracker_ModuleToTrackRelationship(orig_IUseARelationshipTracker_ModuleToTrackRelationship orig, global::MouseAI self, CreatureTemplate.Relationship relationship);
		public delegate CreatureTemplate.Relationship orig_IUseARelationshipTracker_UpdateDynamicRelationship(global::MouseAI self, RelationshipTracker.DynamicRelationship dRelation);
		public delegate CreatureTemplate.Relationship hook_IUseARelationshipTracker_UpdateDynamicRelationship(orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, global::MouseAI self, RelationshipTracker.DynamicRelationship dRelation);
		internal static orig_IUseARelationshipTracker_ModuleToTrackRelationship moduleToTrackRelationship = (self, relationship) => null;
		internal static orig_IUseARelationshipTracker_UpdateDynamicRelationship updateDynamicRelationship = (self, dRelation) => self.StaticRelationship(dRelation.trackerRep.representedCreature);
		public static event hook_IUseARelationshipTracker_ModuleToTrackRelationship IUseARelationshipTracker_ModuleToTrackRelationship { add { var next = moduleToTrackRelationship; moduleToTrackRelationship = (self, relationship) => value(next, self, relationship); } remove { } }
		public static event hook_IUseARelationshipTracker_UpdateDynamicRelationship IUseARelationshipTracker_UpdateDynamicRelationship { add { var next = updateDynamicRelationship; updateDynamicRelationship = (self, dRelation) => value(next, self, dRelation); } remove { } }
	}
}

namespace IL
{
	public static class AbstractCreature
	{
		public static event ILContext.Manipulator InitiateAI { add => ILContext.Patch(typeof(global::AbstractCreature).GetMethod(nameof(InitiateAI)), value); remove { } }
	}

	public static class MouseAI
	{
		public static event ILContext.Manipulator Update { add => ILContext.Patch(typeof(global::MouseAI).GetMethod(nameof(Update)), value); remove { } }
	}
}
