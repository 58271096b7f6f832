/*
 * Runs the plugin's Awake once for the whole class with the console captured, then builds the
 * creature templates through the hooked InitStaticWorld, and checks how the hooked game behaves.
 * xUnit makes a new instance for each test, so every test gets its own world in region 2, room and
 * ID counter. The hooks, the captured log and the templates are shared by all tests. The helpers
 * place objects along y 0, spawn creatures from the templates and fire social events through the
 * room's recognizer, and tests then drive the mice through Update, Collide and those events.
 */
using AMicierMice;
using System;
using System.IO;
using System.Reflection;
using Xunit;
using static SocialEventRecognizer.EventID;
using Better = AMicierMice.AMicierMicePlugin.BetterMouseAI;
using Relation = CreatureTemplate.Relationship.Type;
using Type = CreatureTemplate.Type;

public class MiceTests
{
	static readonly string log;
	readonly World world = new() { game = new() { session = new StoryGameSession() }, RegionNumber = 2 };
	readonly Room room = new();
	int ids;

	static MiceTests()
	{
		// Console output goes to a StringWriter while Awake runs and is restored after, so log
		// holds what the plugin printed while loading.
		var output = Console.Out;
		var writer = new StringWriter();
		Console.SetOut(writer);
		typeof(AMicierMicePlugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AMicierMicePlugin(), null);
		Console.SetOut(output);
		log = writer.ToString();
		StaticWorld.InitStaticWorld();
	}

	T Add<T>(T obj, float x) where T : PhysicalObject
	{
		obj.firstChunk.pos = new(x, 0f);
		room.AddObject(obj);
		return obj;
	}
	T Spawn<T>(Type type, float x = 0f, CreatureTemplate template = null) where T : Creature
	{
		// A given template replaces the lookup by type, which lets a test spawn a creature type
		// the shared templates lack. The abstract position is always room 0, tile 0, whatever x
		// is.
		var creature = new AbstractCreature(world, template ?? Array.Find(StaticWorld.creatureTemplates, t => t.type == type), new(0, 0, 0), new(ids++));
		creature.Realize();
		return Add((T)creature.realizedCreature, x);
	}
	LanternMouse Mouse(float x = 0f) => Spawn<LanternMouse>(Type.LanternMouse, x);
	Creature Player() => Spawn<Creature>(Type.Slugcat);
	/// <summary>
	/// inRoom sets only the abstract room of the item's position, and its chunk still sits at x in
	/// this room.
	/// </summary>
	EdibleItem Food(float x = 0f, int inRoom = 0, bool edible = true) => Add(new EdibleItem(new(world, new(inRoom, (int)x, 0), new(ids++))) { Edible = edible }, x);
	void Event(SocialEventRecognizer.EventID id, Creature subject, Creature obj, PhysicalObject item) => room.socialEventRecognizer.SocialEvent(id, subject, obj, item);
	SocialMemory.Relationship Memory(LanternMouse mouse, Creature of) => mouse.State.socialMemory.GetOrInitiateRelationship(of.abstractCreature.ID);
	float Community(int player) => world.game.session.creatureCommunities.LikeOfPlayer(Better.LanternMiceCommunity, 2, player);

	[Fact]
	public void LoadingGreetsAndHooksWithoutError()
	{
		Assert.Contains("[Info:A Micier Mice] Hello Rain World from A Micier Mice!", log);
		Assert.Contains("IL1 Done", log);
		Assert.DoesNotContain("[Error", log);
	}

	[Fact]
	public void OnlyTheLanternMouseTemplateIsChanged()
	{
		foreach (var template in StaticWorld.creatureTemplates)
		{
			bool mouse = template.type == Type.LanternMouse;
			// For the lantern mouse both flags must be true, and for every other template both
			// must be false.
			Assert.Equal((mouse, mouse), (template.stowFoodInDen, template.socialMemory));
			Assert.Same(mouse ? Better.LanternMiceCommunity : null, template.communityID);
		}
		Assert.NotNull(Mouse().State.socialMemory);
	}

	[Fact]
	public void RealizedMouseGetsBetterMouseAI()
	{
		Assert.Equal(15f, Assert.IsType<Better>(Mouse().AI).friendTracker.tamingDifficlty);
		Assert.IsType<FlyAI>(Spawn<Fly>(Type.Fly).AI);
	}

	[Fact]
	public void RewrittenUpdateFearsThePlayerThroughDynamicRelationship()
	{
		var player = Player();
		var mouse = Mouse();
		Assert.Equal(Relation.Ignores, mouse.AI.StaticRelationship(player.abstractCreature).type);
		mouse.Update(true);
		// The static relationship to the player is Ignores, so the fear of one third has to come
		// through the dynamic relationship that the hooked Update reads.
		Assert.Equal(1f / 3f, mouse.AI.fear, 3);
		Assert.False(mouse.AI.wantToSleep);
	}

	[Fact]
	public void MouseGathersFoodAndCarriesItHome()
	{
		var mouse = Mouse();
		var food = Food(50f);
		var near = Food(8f);
		mouse.AI.denFinder.den = new(0, 9, 9);
		mouse.Collide(food, 0, 0);
		Assert.Same(food, mouse.grasps[0].grabbed);
		mouse.mainBodyChunk.pos = new(30f, 5f);
		mouse.Update(true);
		mouse.Update(false);
		Assert.Equal(mouse.mainBodyChunk.pos, food.firstChunk.pos);
		Assert.Equal(200, mouse.abstractCreature.remainInDenCounter);
		Assert.Equal(MouseAI.Behavior.ReturnPrey, mouse.AI.behavior);
		Assert.Equal(new WorldCoordinate(0, 9, 9), mouse.abstractCreature.abstractAI.destination);
		// With the food moved about 170 units from the mouse at (30, 5), two updates must leave
		// the mouse holding nothing and the den counter at 0.
		food.firstChunk.pos = new(200f, 0f);
		mouse.Update(true);
		mouse.Update(true);
		Assert.Null(mouse.grasps[0]);
		Assert.Equal(0, mouse.abstractCreature.remainInDenCounter);
		mouse.mainBodyChunk.pos = new(0f, 0f);
		mouse.Update(true);
		Assert.Same(near, mouse.grasps[0].grabbed);
		// Once the held food stops being edible, the next update must drop it.
		near.Edible = false;
		mouse.Update(true);
		Assert.Null(mouse.grasps[0]);
	}

	[Fact]
	public void FoodHeldByAnotherOrFarInAnotherRoomIsNotTaken()
	{
		var mouse = Mouse();
		var held = Food();
		// Another mouse at x 300 grabs the food first, so this mouse must not take it.
		Mouse(300f).Collide(held, 0, 0);
		mouse.Collide(held, 0, 0);
		// In abstract room 1, food 50 units away is refused while food 8 units away is taken.
		mouse.Collide(Food(50f, inRoom: 1), 0, 0);
		Assert.Null(mouse.grasps[0]);
		var near = Food(8f, inRoom: 1);
		mouse.Collide(near, 0, 0);
		Assert.Same(near, mouse.grasps[0].grabbed);
	}

	[Fact]
	public void WhatIsNotEdibleIsTakenOnlyIfTheMouseEatsIt()
	{
		var mouse = Mouse();
		var worm = Spawn<Creature>(null, template: new CreatureTemplate(new("Worm")));
		mouse.Collide(worm, 0, 0);
		Assert.Null(mouse.grasps[0]);
		mouse.abstractCreature.creatureTemplate.relationships[worm.abstractCreature.creatureTemplate.type] = new(Relation.Eats, 1f);
		mouse.Collide(worm, 0, 0);
		Assert.Same(worm, mouse.grasps[0].grabbed);
	}

	[Fact]
	public void HeldFoodIsSwappedOnlyForTheGift()
	{
		var mouse = Mouse();
		var first = Food();
		var gift = Food();
		mouse.Collide(first, 0, 0);
		mouse.Collide(gift, 0, 0);
		Assert.Same(first, mouse.grasps[0].grabbed);
		Event(ItemOffering, Player(), mouse, gift);
		mouse.Collide(gift, 0, 0);
		Assert.Same(gift, mouse.grasps[0].grabbed);
		Assert.Empty(first.grabbedBy);
	}

	[Fact]
	public void HangingMouseLuresFly()
	{
		var mouse = Mouse(40f);
		mouse.ropeAttatchedPos = new(40f, 50f);
		var fly = Spawn<Fly>(Type.Fly, 300f);
		for (int i = 0; i < 200 && fly.AI.lure == null; i++) mouse.Update(true);
		Assert.Equal("FakeLure", fly.AI.lure.GetType().Name);
		Assert.Equal(mouse.firstChunk.pos, fly.AI.lure.firstChunk.pos);
		// The lure is expected to last between 5 and 79 frames, inclusive.
		Assert.InRange(fly.AI.luredCounter, 5, 79);
	}

	[Fact]
	public void NoLureWithoutRopeOrFliesOrBeyond800OrAgainstANearerLure()
	{
		var far = Mouse(900f);
		far.ropeAttatchedPos = new(900f, 50f);
		far.Update(true);
		var fly = Spawn<Fly>(Type.Fly);
		var loose = Mouse(100f);
		var near = Mouse(50f);
		near.ropeAttatchedPos = new(50f, 50f);
		var middle = Mouse(300f);
		middle.ropeAttatchedPos = new(300f, 50f);
		// The far mouse is 900 from the fly at 0 and the loose one has no rope, so 100 updates of
		// each must leave the fly unlured.
		for (int i = 0; i < 100; i++)
		{
			far.Update(true);
			loose.Update(true);
		}
		Assert.Null(fly.AI.lure);
		while (fly.AI.lure == null) near.Update(true);
		var lure = fly.AI.lure;
		// The mouse at 300 is farther than the one at 50, whose lure the fly already follows, so
		// its updates must not replace that lure.
		for (int i = 0; i < 100; i++) middle.Update(true);
		Assert.Same(lure, fly.AI.lure);
	}

	[Fact]
	public void GiftTamesMouse()
	{
		var player = Player();
		var mouse = Mouse();
		var food = Food(60f);
		Event(ItemOffering, player, mouse, food);
		Assert.Same(food, mouse.AI.friendTracker.giftOfferedToMe.item);
		mouse.Update(true);
		Assert.Equal(Better.RetrieveGift, mouse.AI.behavior);
		Assert.Equal(food.abstractPhysicalObject.pos, mouse.abstractCreature.abstractAI.destination);
		mouse.Collide(food, 0, 0);
		// One fetched gift raises the player's like by 0.08, its temporary like by 0.12 and the
		// community's like in region 2 by 0.12.
		Assert.Equal(0.08f, Memory(mouse, player).like, 4);
		Assert.Equal(0.12f, Memory(mouse, player).tempLike, 4);
		Assert.Equal(0.12f, Community(0), 4);
		Event(NonLethalAttack, player, Player(), null);
		// An attack by the player on another creature then adds 0.04 to this mouse's like.
		Assert.Equal(0.12f, Memory(mouse, player).like, 4);
	}

	[Fact]
	public void OutsideStoryGiftsCountForTheGiverAndUnwantedOfferingsLeaveNoGift()
	{
		// With a base session instead of a story session, the gift is credited to the giver's
		// player number 1 and not to player 0.
		world.game.session = new GameSession();
		var player = Player();
		((PlayerState)player.State).playerNumber = 1;
		var mouse = Mouse();
		var food = Food();
		// An inedible offering leaves the friend tracker without a gift.
		Event(ItemOffering, player, mouse, Food(edible: false));
		Assert.Null(mouse.AI.friendTracker.giftOfferedToMe);
		Event(ItemOffering, player, mouse, food);
		mouse.Collide(food, 0, 0);
		Assert.Equal(0.12f, Community(1), 4);
		Assert.Equal(0f, Community(0));
	}

	[Fact]
	public void MouseFearsThievesAttackersAndWhoeverTradesMice()
	{
		var player = Player();
		var mouse = Mouse();
		var fly = Spawn<Fly>(Type.Fly);
		Event(Theft, player, fly, Food());
		// A theft by the player adds 0.03 fear and takes 0.03 like.
		Assert.Equal(0.03f, Memory(mouse, player).fear, 4);
		Assert.Equal(-0.03f, Memory(mouse, player).like, 4);
		Event(NonLethalAttack, fly, Mouse(), null);
		Assert.Equal(0.03f, Memory(mouse, fly).fear, 4);
		Event(ItemOffering, fly, player, Mouse());
		// Offering a mouse as an item adds 0.03 fear of both the giver and the receiver, which
		// raises each to 0.06.
		Assert.Equal(0.06f, Memory(mouse, fly).fear, 4);
		Assert.Equal(0.06f, Memory(mouse, player).fear, 4);
	}

	[Fact]
	public void MouseIgnoresAPlayerItLikesOrWhoOffersAGiftElseFearsByLike()
	{
		var player = Player();
		var mouse = Mouse();
		Memory(mouse, player).InfluenceLike(0.6f);
		Assert.Equal(Relation.Ignores, mouse.AI.DynamicRelationship(player.abstractCreature).type);
		mouse.Update(true);
		// One update moves temporary like from 0 toward the like of 0.6 by 0.0003.
		Assert.Equal(0.0003f, Memory(mouse, player).tempLike, 5);
		var shy = Mouse();
		Event(ItemOffering, player, shy, Food());
		Assert.Equal(Relation.Ignores, shy.AI.DynamicRelationship(player.abstractCreature).type);
	}
}
