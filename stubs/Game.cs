// Stand-in for the game the plugin is made for: its creatures, AI modules, rooms and social
// memory as plain fields and the few rules the plugin relies on; no physics, drawing or sound.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExtEnum<T> where T : ExtEnum<T>
{
	public readonly string value;
	/// <summary>
	/// register is ignored and no list of values is kept, unlike the game's ExtEnum, where
	/// registered values join the type's entry list.
	/// </summary>
	public ExtEnum(string value, bool register = false) => this.value = value;
	public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a?.value == b?.value;
	public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
	public override bool Equals(object obj) => obj is ExtEnum<T> other && other.value == value;
	public override int GetHashCode() => value.GetHashCode();
}

public record struct WorldCoordinate(int room, int x, int y);

public record struct EntityID(int number);

public class World
{
	public RainWorldGame game;
	public int RegionNumber;
}

public class RainWorldGame
{
	public GameSession session;
}

public class GameSession
{
	public CreatureCommunities creatureCommunities = new();
}

public class StoryGameSession : GameSession
{
}

public class CreatureCommunities
{
	public class CommunityID : ExtEnum<CommunityID>
	{
		public CommunityID(string value, bool register = false) : base(value, register) { }
	}

	private readonly Dictionary<(CommunityID, int, int), float> likes = new();
	public float LikeOfPlayer(CommunityID commID, int region, int playerNumber) => Mathf.Clamp(likes.GetValueOrDefault((commID, region, playerNumber)), -1f, 1f);
	/// <summary>
	/// Both bleed arguments are ignored and only this one key changes. The game also spreads part
	/// of the influence to other regions and communities.
	/// </summary>
	public void InfluenceLikeOfPlayer(CommunityID commID, int region, int playerNumber, float influence, float interRegionBleed, float interCommunityBleed) => likes[(commID, region, playerNumber)] = likes.GetValueOrDefault((commID, region, playerNumber)) + influence;
}

public class CreatureTemplate
{
	public class Type : ExtEnum<Type>
	{
		public Type(string value, bool register = false) : base(value, register) { }
		public static readonly Type Slugcat = new("Slugcat"), LanternMouse = new("LanternMouse"), Fly = new("Fly");
	}

	public struct Relationship
	{
		public class Type : ExtEnum<Type>
		{
			public Type(string value, bool register = false) : base(value, register) { }
			public static readonly Type Ignores = new("Ignores"), Eats = new("Eats"), Afraid = new("Afraid");
		}

		public Type type;
		public float intensity;
		public Relationship(Type type, float intensity) { this.type = type; this.intensity = intensity; }
	}

	public Type type;
	public CreatureCommunities.CommunityID communityID;
	public bool stowFoodInDen, socialMemory;
	public Dictionary<Type, Relationship> relationships = new();
	public CreatureTemplate(Type type) => this.type = type;
}

public static class StaticWorld
{
	public static CreatureTemplate[] creatureTemplates;
	public static void InitStaticWorld() => On.StaticWorld.initStaticWorld();
	/// <summary>
	/// Builds only these three templates with default fields and no relationships, unlike the game,
	/// which builds one for each creature type with its relationships set.
	/// </summary>
	internal static void OrigInitStaticWorld() => creatureTemplates = new[] { CreatureTemplate.Type.Slugcat, CreatureTemplate.Type.LanternMouse, CreatureTemplate.Type.Fly }.Select(type => new CreatureTemplate(type)).ToArray();
}

public class SocialMemory
{
	public class Relationship
	{
		public float like, tempLike, fear, tempFear;
		public void InfluenceLike(float influence) => like = Mathf.Clamp(like + influence, -1f, 1f);
		public void InfluenceTempLike(float influence) => tempLike = Mathf.Clamp(tempLike + influence, -1f, 1f);
		public void InfluenceFear(float influence) => fear = Mathf.Clamp(fear + influence, -1f, 1f);
		public void InfluenceTempFear(float influence) => tempFear = Mathf.Clamp(tempFear + influence, -1f, 1f);
	}

	public Dictionary<EntityID, Relationship> relationShips = new();
	public Relationship GetOrInitiateRelationship(EntityID subjectID) => relationShips.TryGetValue(subjectID, out var relationship) ? relationship : relationShips[subjectID] = new();
	public float GetLike(EntityID subjectID) => relationShips.GetValueOrDefault(subjectID)?.like ?? 0f;
	public float GetTempLike(EntityID subjectID) => relationShips.GetValueOrDefault(subjectID)?.tempLike ?? 0f;
	public void EvenOutAllTemps(float speed)
	{
		foreach (var relationship in relationShips.Values)
		{
			relationship.tempLike = Mathf.Lerp(relationship.tempLike, relationship.like, speed);
			relationship.tempFear = Mathf.Lerp(relationship.tempFear, relationship.fear, speed);
		}
	}
}

public class CreatureState
{
	public SocialMemory socialMemory;
}

public class PlayerState : CreatureState
{
	public int playerNumber;
}

public abstract class AbstractWorldEntity
{
	public World world;
	public EntityID ID;
	public WorldCoordinate pos;
	protected AbstractWorldEntity(World world, WorldCoordinate pos, EntityID ID) { this.world = world; this.pos = pos; this.ID = ID; }
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
	public AbstractPhysicalObject(World world, WorldCoordinate pos, EntityID ID) : base(world, pos, ID) { }
}

public class AbstractCreature : AbstractPhysicalObject
{
	public CreatureTemplate creatureTemplate;
	public CreatureState state;
	public AbstractCreatureAI abstractAI = new();
	public Creature realizedCreature;
	public int remainInDenCounter;

	public AbstractCreature(World world, CreatureTemplate creatureTemplate, WorldCoordinate pos, EntityID ID) : base(world, pos, ID)
	{
		this.creatureTemplate = creatureTemplate;
		state = creatureTemplate.type == CreatureTemplate.Type.Slugcat ? new PlayerState() : new CreatureState();
		if (creatureTemplate.socialMemory) state.socialMemory = new();
	}

	public void Realize()
	{
		realizedCreature = creatureTemplate.type == CreatureTemplate.Type.LanternMouse ? new LanternMouse(this) : creatureTemplate.type == CreatureTemplate.Type.Fly ? new Fly(this) : new Creature(this);
		InitiateAI();
	}

	public void InitiateAI()
	{
		// Only lantern mice and flies get an AI here, while the game creates AIs for many more
		// creature types.
		if (creatureTemplate.type == CreatureTemplate.Type.LanternMouse)
			abstractAI.RealAI = new MouseAI(this, world);
		else if (creatureTemplate.type == CreatureTemplate.Type.Fly)
			abstractAI.RealAI = new FlyAI(this, world);
	}
}

public class AbstractCreatureAI
{
	public ArtificialIntelligence RealAI;
	public WorldCoordinate destination;
	public void SetDestination(WorldCoordinate destination) => this.destination = destination;
}

public class BodyChunk
{
	public Vector2 pos, lastPos, lastLastPos, vel;
	public void MoveFromOutsideMyUpdate(bool eu, Vector2 newPos) { lastPos = pos; pos = newPos; }
}

public interface IPlayerEdible
{
	bool Edible { get; }
}

public class PhysicalObject
{
	public AbstractPhysicalObject abstractPhysicalObject;
	public Room room;
	public BodyChunk[] bodyChunks = { new() };
	public List<Creature.Grasp> grabbedBy = new();
	public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject) => this.abstractPhysicalObject = abstractPhysicalObject;
	public BodyChunk firstChunk => bodyChunks[0];
}

public class EdibleItem : PhysicalObject, IPlayerEdible
{
	public bool Edible { get; set; } = true;
	public EdibleItem(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
}

public class FlyLure : PhysicalObject
{
	public FlyLure(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject) { }
}

public class Creature : PhysicalObject
{
	public class Grasp
	{
		public enum Shareability { CanNotShare }
		public Creature grabber;
		public PhysicalObject grabbed;
		public BodyChunk grabbedChunk;
	}

	public AbstractCreature abstractCreature;
	public Grasp[] grasps = new Grasp[1];
	public Creature(AbstractCreature abstractCreature) : base(abstractCreature) => this.abstractCreature = abstractCreature;
	public CreatureState State => abstractCreature.state;
	public BodyChunk mainBodyChunk => firstChunk;

	/// <summary>
	/// Always succeeds and ignores shareability, dominance and pacifying, unlike the game, where a
	/// grab can fail against another grabber.
	/// </summary>
	public bool Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed, Grasp.Shareability shareability, float dominance, bool overrideEquallyDominant, bool pacifying)
	{
		grasps[graspUsed]?.grabbed.grabbedBy.Remove(grasps[graspUsed]);
		grasps[graspUsed] = new Grasp { grabber = this, grabbed = obj, grabbedChunk = obj.bodyChunks[chunkGrabbed] };
		obj.grabbedBy.Add(grasps[graspUsed]);
		return true;
	}

	public void LoseAllGrasps()
	{
		for (int i = 0; i < grasps.Length; i++)
		{
			grasps[i]?.grabbed.grabbedBy.Remove(grasps[i]);
			grasps[i] = null;
		}
	}
}

public class LanternMouse : Creature
{
	public Vector2? ropeAttatchedPos;
	public float runSpeed;
	public LanternMouse(AbstractCreature abstractCreature) : base(abstractCreature) { }
	public MouseAI AI => abstractCreature.abstractAI.RealAI as MouseAI;
	public void DetatchRope() => ropeAttatchedPos = null;
	/// <summary>
	/// Squeak and CarryObject do nothing here. In the game Squeak makes a sound and CarryObject
	/// moves the held item with the mouse.
	/// </summary>
	public void Squeak(float stress) { }
	public void CarryObject() { }
	public void Update(bool eu) => On.LanternMouse.update(this, eu);
	public void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) => On.LanternMouse.collide(this, otherObject, myChunk, otherChunk);
}

public class Fly : Creature
{
	public Fly(AbstractCreature abstractCreature) : base(abstractCreature) { }
	public FlyAI AI => abstractCreature.abstractAI.RealAI as FlyAI;
}

public class FliesRoomAI
{
	public List<Fly> flies = new();
}

public class Room
{
	public List<PhysicalObject>[] physicalObjects = { new() };
	public FliesRoomAI fliesRoomAi;
	public SocialEventRecognizer socialEventRecognizer;
	public Room() => socialEventRecognizer = new(this);

	public void AddObject(PhysicalObject obj)
	{
		physicalObjects[0].Add(obj);
		obj.room = this;
		if (obj is Fly fly) (fliesRoomAi ??= new()).flies.Add(fly);
	}

	/// <summary>
	/// Always true here, where the game traces the line between the points through the room's
	/// terrain.
	/// </summary>
	public bool VisualContact(Vector2 a, Vector2 b) => true;
}

public interface IReactToSocialEvents
{
	void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem);
}

public class SocialEventRecognizer
{
	public class EventID : ExtEnum<EventID>
	{
		public EventID(string value, bool register = false) : base(value, register) { }
		public static readonly EventID ItemOffering = new("ItemOffering"), Theft = new("Theft"), NonLethalAttackAttempt = new("NonLethalAttackAttempt"), NonLethalAttack = new("NonLethalAttack"), LethalAttackAttempt = new("LethalAttackAttempt"), LethalAttack = new("LethalAttack"), Killing = new("Killing");
	}

	public class OwnedItemOnGround
	{
		public PhysicalObject item;
		public Creature owner;
	}

	public Room room;
	public List<OwnedItemOnGround> ownedItemsOnGround = new();
	public SocialEventRecognizer(Room room) => this.room = room;
	public OwnedItemOnGround ItemOwnership(PhysicalObject item) => ownedItemsOnGround.Find(owned => owned.item == item);

	public void SocialEvent(EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
	{
		if (ID == EventID.ItemOffering) ownedItemsOnGround.Add(new OwnedItemOnGround { item = involvedItem, owner = subjectCrit });
		foreach (var obj in room.physicalObjects[0].ToList())
			if (obj is Creature crit && crit.abstractCreature.abstractAI.RealAI is IReactToSocialEvents reactor) reactor.SocialEvent(ID, subjectCrit, objectCrit, involvedItem);
	}
}

public class Tracker
{
	public class CreatureRepresentation
	{
		public AbstractCreature representedCreature;
	}
}

public class RelationshipTracker
{
	public class DynamicRelationship
	{
		public Tracker.CreatureRepresentation trackerRep;
	}
}

public interface IUseARelationshipTracker
{
	AIModule ModuleToTrackRelationship(CreatureTemplate.Relationship relationship);
	CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
}

public class AIModule
{
	public ArtificialIntelligence AI;
	public AIModule(ArtificialIntelligence AI) => this.AI = AI;
	public virtual float Utility() => 0f;
}

public class FriendTracker : AIModule
{
	public interface IHaveFriendTracker
	{
		void GiftRecieved(SocialEventRecognizer.OwnedItemOnGround giftOfferedToMe);
	}

	public SocialEventRecognizer.OwnedItemOnGround giftOfferedToMe;
	public float tamingDifficlty;
	public bool followClosestFriend;
	public FriendTracker(ArtificialIntelligence AI) : base(AI) { }

	public void GiftRecieved()
	{
		(AI as IHaveFriendTracker)?.GiftRecieved(giftOfferedToMe);
		giftOfferedToMe = null;
	}
}

public class ThreatTracker : AIModule
{
	public float Panic;
	public ThreatTracker(ArtificialIntelligence AI) : base(AI) { }
	public override float Utility() => Panic;
}

public class PreyTracker : AIModule
{
	public PreyTracker(ArtificialIntelligence AI) : base(AI) { }
}

public class PathFinder : AIModule
{
	public PathFinder(ArtificialIntelligence AI) : base(AI) { }
	/// <summary>
	/// Only compares room numbers, where the game checks whether the creature can path to the tile
	/// and back.
	/// </summary>
	public bool CoordinateReachableAndGetbackable(WorldCoordinate coord) => coord.room == AI.creature.pos.room;
}

public class DenFinder : AIModule
{
	public WorldCoordinate? den;
	public DenFinder(ArtificialIntelligence AI) : base(AI) { }
	public WorldCoordinate? GetDenPosition() => den;
}

public class UtilityComparer : AIModule
{
	private readonly List<AIModule> modules = new();
	public UtilityComparer(ArtificialIntelligence AI) : base(AI) { }
	/// <summary>
	/// Smoother, weight and stickyness are ignored, so the raw Utility values alone decide, unlike
	/// the game's weighted and sticky comparison.
	/// </summary>
	public void AddComparedModule(AIModule module, object smoother, float weight, float stickyness) => modules.Add(module);
	public AIModule HighestUtilityModule() => modules.Where(module => module.Utility() > 0f).OrderByDescending(module => module.Utility()).FirstOrDefault();
}

public class ArtificialIntelligence
{
	public AbstractCreature creature;
	public FriendTracker friendTracker;
	public PathFinder pathFinder;
	public PreyTracker preyTracker;
	public ThreatTracker threatTracker;
	public DenFinder denFinder;
	public UtilityComparer utilityComparer;
	public ArtificialIntelligence(AbstractCreature creature, World world) => this.creature = creature;

	public void AddModule(AIModule module)
	{
		if (module is FriendTracker tracker) friendTracker = tracker;
	}

	public CreatureTemplate.Relationship StaticRelationship(AbstractCreature otherCreature) => creature.creatureTemplate.relationships.TryGetValue(otherCreature.creatureTemplate.type, out var relationship) ? relationship : new(CreatureTemplate.Relationship.Type.Ignores, 0f);
	public CreatureTemplate.Relationship DynamicRelationship(AbstractCreature otherCreature) => this is IUseARelationshipTracker user ? user.UpdateDynamicRelationship(new RelationshipTracker.DynamicRelationship { trackerRep = new Tracker.CreatureRepresentation { representedCreature = otherCreature } }) : StaticRelationship(otherCreature);
	public void SetDestination(WorldCoordinate destination) => creature.abstractAI.SetDestination(destination);
	public virtual void Update() { }
}

public class FlyAI : ArtificialIntelligence
{
	public FlyLure lure;
	public int luredCounter;
	public FlyAI(AbstractCreature creature, World world) : base(creature, world) { }
}

public class MouseAI : ArtificialIntelligence, IUseARelationshipTracker
{
	public class Behavior : ExtEnum<Behavior>
	{
		public Behavior(string value, bool register = false) : base(value, register) { }
		public static readonly Behavior Idle = new("Idle"), Flee = new("Flee"), ReturnPrey = new("ReturnPrey");
	}

	public LanternMouse mouse;
	public Behavior behavior = Behavior.Idle;
	public float currentUtility, fear;
	public bool wantToSleep;

	public MouseAI(AbstractCreature creature, World world) : base(creature, world)
	{
		mouse = creature.realizedCreature as LanternMouse;
		pathFinder = new(this);
		preyTracker = new(this);
		threatTracker = new(this);
		denFinder = new(this);
		utilityComparer = new(this);
		utilityComparer.AddComparedModule(threatTracker, null, 1f, 1.1f);
	}

	public override void Update()
	{
		AIModule aimodule = utilityComparer.HighestUtilityModule();
		currentUtility = aimodule?.Utility() ?? 0f;
		behavior = aimodule == threatTracker ? Behavior.Flee : Behavior.Idle;
		if (behavior == Behavior.Idle && denFinder.GetDenPosition() != null)
			creature.abstractAI.SetDestination(denFinder.GetDenPosition().Value);
		fear = threatTracker.Panic;
		wantToSleep = true;
		foreach (var obj in mouse.room.physicalObjects[0])
			if (obj is Creature crit && crit != mouse && StaticRelationship(crit.abstractCreature).type == CreatureTemplate.Relationship.Type.Afraid)
			{
				wantToSleep = false;
				fear = Mathf.Max(fear, StaticRelationship(crit.abstractCreature).intensity);
			}
	}

	AIModule IUseARelationshipTracker.ModuleToTrackRelationship(CreatureTemplate.Relationship relationship) => On.MouseAI.moduleToTrackRelationship(this, relationship);
	CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation) => On.MouseAI.updateDynamicRelationship(this, dRelation);
}

namespace RWCustom
{
	public static class Custom
	{
		public static bool DistLess(Vector2 a, Vector2 b, float dist) => Vector2.Distance(a, b) < dist;
		public static float LerpMap(float val, float fromA, float fromB, float toA, float toB, float exponent) => Mathf.Lerp(toA, toB, Mathf.Pow(Mathf.InverseLerp(fromA, fromB, val), exponent));
	}
}
