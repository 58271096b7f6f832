// The host's part: loads the plugin as the loader does, builds a room and runs lantern mice in it.
using AMicierMice;
using System;
using System.Reflection;

// Awake is not public, so it is called by reflection on a new plugin instance. It comes before
// InitStaticWorld because a hook added to an On event only changes calls made after it is added.
typeof(AMicierMicePlugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AMicierMicePlugin(), null);
StaticWorld.InitStaticWorld();
var world = new World { game = new() { session = new StoryGameSession() }, RegionNumber = 1 };
var room = new Room();
// Counter for EntityIDs: each spawned creature or item takes the next number, and social memory is
// keyed by these IDs.
int ids = 0;
// Sets the object's first chunk at (x, 0) and puts it in the room. Spawn and Food both end here.
T Add<T>(T obj, float x) where T : PhysicalObject
{
	obj.firstChunk.pos = new(x, 0f);
	room.AddObject(obj);
	return obj;
}
T Spawn<T>(CreatureTemplate.Type type, float x) where T : Creature
{
	// The template is looked up by type in the array InitStaticWorld filled, and x is cut to an
	// int for the tile x of the abstract position.
	var creature = new AbstractCreature(world, Array.Find(StaticWorld.creatureTemplates, template => template.type == type), new(0, (int)x, 0), new(ids++));
	creature.Realize();
	return Add((T)creature.realizedCreature, x);
}
EdibleItem Food(float x) => Add(new EdibleItem(new(world, new(0, (int)x, 0), new(ids++))), x);

var player = Spawn<Creature>(CreatureTemplate.Type.Slugcat, 0f);
var gatherer = Spawn<LanternMouse>(CreatureTemplate.Type.LanternMouse, 200f);
Console.WriteLine($"The lantern mouse's AI is a {gatherer.AI.GetType().Name}.");
gatherer.AI.denFinder.den = new(0, 500, 0);
// The fruit lies 5 units from the mouse at x 200.
var fruit = Food(205f);
gatherer.Update(true);
gatherer.Update(false);
Console.WriteLine($"Gathering: holds the food {gatherer.grasps[0]?.grabbed == fruit}, behavior {gatherer.AI.behavior.value}, heading to x {gatherer.abstractCreature.abstractAI.destination.x}.");

var hanging = Spawn<LanternMouse>(CreatureTemplate.Type.LanternMouse, 400f);
hanging.ropeAttatchedPos = new(400f, 50f);
var fly = Spawn<Fly>(CreatureTemplate.Type.Fly, 600f);
int frames = 0;
while (fly.AI.lure == null && frames++ < 100) hanging.Update(true);
Console.WriteLine($"Luring: after {frames} frames the fly is lured to x {fly.AI.lure?.firstChunk.pos.x} for {fly.AI.luredCounter} frames.");

var tame = Spawn<LanternMouse>(CreatureTemplate.Type.LanternMouse, 800f);
var gift = Food(760f);
// GetLike gives 0 while the mouse holds no memory of the player's ID.
float Like() => tame.State.socialMemory.GetLike(player.abstractCreature.ID);
Console.WriteLine($"Taming: like of the player before the gift {Like():0.00}.");
room.socialEventRecognizer.SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player, tame, gift);
tame.Update(true);
Console.WriteLine($"Taming: gift offered, behavior {tame.AI.behavior.value}, heading to x {tame.abstractCreature.abstractAI.destination.x}.");
// No physics runs here, so touching the gift is called directly.
tame.Collide(gift, 0, 0);
// Community like is read for region 1, the world's region number, and for player number 0.
Console.WriteLine($"Taming: gift fetched, like of the player {Like():0.00}, the community's {world.game.session.creatureCommunities.LikeOfPlayer(AMicierMicePlugin.BetterMouseAI.LanternMiceCommunity, 1, 0):0.00}.");
