/*
 * Changes how Rain World lantern mice behave: they grab edible things they touch or stand near,
 * carry them home, take gifts, remember how players treat them, and draw flies while hanging from
 * a rope. Awake installs On-hooks on the mouse's update and collision, edits the lantern mouse
 * template, and patches AbstractCreature.InitiateAI so mice get a BetterMouseAI instead of a plain
 * MouseAI. BetterMouseAI.hook patches MouseAI.Update to add the gift and prey-return behaviours,
 * and overrides how mice relate to slugcats. MouseWantstoEat is the shared test that grabbing,
 * carrying, gift handling and behaviour choice all rely on.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using UnityEngine;
using On;
using RWCustom;
using MonoMod.Cil;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System.Linq;
using Random = UnityEngine.Random;
using BepInEx.Configuration;
using static System.Linq.Enumerable;
using System.Runtime.CompilerServices;

namespace AMicierMice
{
	[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
	public class AMicierMicePlugin : BaseUnityPlugin
	{
		/// <summary>
		/// Set in Awake. BetterMouseAI reaches the logger through it with null-conditionals, so a
		/// null value only skips logging.
		/// </summary>
		public static AMicierMicePlugin plugin;
		public const string PLUGIN_GUID = "brarilio.amiciermice";
		public const string PLUGIN_NAME = "A Micier Mice";
		public const string PLUGIN_VERSION = "0.1.0";

		/// <summary>
		/// Tries to put possiblefood into grasp 0. It does nothing if the mouse already holds that
		/// object or if possiblefood is the mouse itself. It also does nothing if the mouse already
		/// holds something else, unless possiblefood is the gift currently offered to it.
		/// </summary>
		private void Grabifshould(LanternMouse self, PhysicalObject possiblefood)
		{
			if (self.grasps[0]?.grabbed == possiblefood) { return; }
			// When no gift is pending, the gift item is null and never equals possiblefood, so a
			// mouse that is already carrying something ignores any other object.
			if (self.grasps[0] != null && possiblefood != self.AI.friendTracker.giftOfferedToMe?.item) return;
			if (possiblefood == self) { return; }
			if (MouseWantstoEat(self.AI, possiblefood) && possiblefood != self)
			{
				self.Grab(possiblefood, 0, 0, Creature.Grasp.Shareability.CanNotShare, 0.4f, true, true);
				self.Squeak(0.5f);
				// Taking the offered gift tells the friend tracker that the gift was received,
				// which ends the pending offer.
				if (self.AI.friendTracker.giftOfferedToMe?.item == possiblefood)
				{
					self.AI.friendTracker.GiftRecieved();
				}
			}
		}
		private void Awake()
		{
			plugin = this;

			Logger.LogInfo("Hello Rain World from A Micier Mice!");

			BetterMouseAI.hook();

			On.LanternMouse.Update += LanternMouse_Update;

			// The original collision runs first; then whatever the mouse bumped into is offered to
			// Grabifshould.
			On.LanternMouse.Collide += (orig, self, otherobj, mychunk, otherchunk) =>
			{
				orig(self, otherobj, mychunk, otherchunk);
				
				Grabifshould(self, otherobj);
			};

			// The original InitStaticWorld must run first so that creatureTemplates is filled. The
			// lantern mouse template is then changed to stow food in dens, join the LanternMice
			// community and keep social memory.
			On.StaticWorld.InitStaticWorld += (orig) =>
			{
				orig();
				var mousetemp = StaticWorld.creatureTemplates.Where(x => x.type == CreatureTemplate.Type.LanternMouse).FirstOrDefault();
				mousetemp.stowFoodInDen = true;
				mousetemp.communityID = BetterMouseAI.LanternMiceCommunity;
				mousetemp.socialMemory = true;
			};

			// Finds the instructions that store `new MouseAI(this, world)` into abstractAI.RealAI.
			// Before them it emits a delegate that stores a BetterMouseAI, then a branch to a
			// label placed after them, so the original constructor is never reached. If the
			// pattern is not found, GotoNext throws and the error is logged.
			IL.AbstractCreature.InitiateAI += (context) =>
			{
				try
				{
					ILCursor c = new(context);

					c.GotoNext(MoveType.Before,
						x => x.MatchLdarg(0),
						x => x.MatchLdfld<AbstractCreature>("abstractAI"),
						x => x.MatchLdarg(0),
						x => x.MatchLdarg(0),
						x => x.MatchLdfld<AbstractWorldEntity>("world"),
						x => x.MatchNewobj<MouseAI>(),
						x => x.MatchStfld<AbstractCreatureAI>("RealAI"));
					// The label is created here but marked only after the second GotoNext, making
					// the branch jump forward past the original assignment.
					var label = c.DefineLabel();
					c.Emit(OpCodes.Ldarg_0);
					c.EmitDelegate<Action<AbstractCreature>>(self =>
					{
						self.abstractAI.RealAI = new BetterMouseAI(self, self.world);
					});
					c.Emit(OpCodes.Br, label);

					c.GotoNext(MoveType.After,
						x => x.MatchLdarg(0),
						x => x.MatchLdfld<AbstractCreature>("abstractAI"),
						x => x.MatchLdarg(0),
						x => x.MatchLdarg(0),
						x => x.MatchLdfld<AbstractWorldEntity>("world"),
						x => x.MatchNewobj<MouseAI>(),
						x => x.MatchStfld<AbstractCreatureAI>("RealAI"));
					c.MarkLabel(label);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex);
				}
			};
		}

		/// <summary>
		/// Runs the game's own carrying code first. It keeps the object pinned to the mouse body
		/// only while it is within 100 units and the mouse still wants it. Reach is not required
		/// here, because the mouse's own grasp would otherwise count against it. If either check
		/// fails, the mouse drops everything. Exceptions, such as grasp 0 being emptied by
		/// self.CarryObject, are swallowed.
		/// </summary>
		private void CarryObject(LanternMouse self, bool eu)
		{
			try
			{
				self.CarryObject();
				if (Custom.DistLess(self.mainBodyChunk.pos, self.grasps[0].grabbedChunk.pos, 100f) && MouseWantstoEat(self.AI, self.grasps[0].grabbed, false))
				{
					self.grasps[0].grabbedChunk.MoveFromOutsideMyUpdate(eu, self.mainBodyChunk.pos);
					self.grasps[0].grabbedChunk.vel = self.mainBodyChunk.vel;
				}
				else
				{
					self.LoseAllGrasps();
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Returns true only if the object is edible to the mouse and counts as reachable.
		/// Reachable means the pathfinder can reach the object's abstract position and come back,
		/// or the object is within 10 units. An object held by more than one grasp, or by one
		/// grabber other than this mouse, is not reachable. Passing want_to_reach=false skips
		/// reachability entirely. Any exception gives false.
		/// </summary>
		public static bool MouseWantstoEat(MouseAI AI, PhysicalObject obj, bool want_to_reach = true)
		{
			try
			{
				if (obj == null) return false;
				if (AI == null) return false;

				// If the object has no abstract object, the mouse's own position is tested, which
				// makes the path check trivially about where the mouse is.
				bool abletoget = AI.pathFinder.CoordinateReachableAndGetbackable((obj.abstractPhysicalObject?.pos ?? AI.creature.pos));
				abletoget = abletoget || Custom.DistLess(obj.firstChunk.pos, AI.mouse.mainBodyChunk.pos, 10f);
				if (obj.grabbedBy.Count > 1)
				{
					abletoget = false;
				}
				if (obj.grabbedBy.Count == 1)
					if (obj.grabbedBy[0].grabber != AI.mouse)
					{
						abletoget = false;
					}
				if (!want_to_reach) abletoget = true;

				// Edible means a player-edible item whose Edible flag is true, or a creature this
				// mouse's template statically Eats.
				bool result = obj is IPlayerEdible food && food.Edible;
				if (obj is Creature crit)
				if (AI.StaticRelationship(crit.abstractCreature).type == CreatureTemplate.Relationship.Type.Eats)
				{
					result = true;
				}
				
				return result && abletoget;
			}
			catch (Exception)
			{
				return false;
			}

		}
		/// <summary>
		/// Runs after the original update. remainInDenCounter is set to 200 while something is held
		/// and cleared otherwise. Each tick the mouse then carries, grabs nearby food and lures
		/// flies.
		/// </summary>
		private void LanternMouse_Update(On.LanternMouse.orig_Update orig, LanternMouse self, bool eu)
		{
			orig(self, eu);
			if (self.abstractCreature != null) self.abstractCreature.remainInDenCounter = self.grasps[0] != null ? 200 : 0;

			if (self.grasps[0] != null)
			{
				CarryObject(self, eu);
			}

			// Every physical object in the room is scanned on every tick, but only objects within
			// 10 units of the mouse's body are tried.
			foreach (var list in self.room.physicalObjects) foreach (var possiblyfood in list)
				{
					if (Custom.DistLess(possiblyfood.firstChunk.pos, self.mainBodyChunk.pos, 10f))
					{
						Grabifshould(self, possiblyfood);
					}
				}
			// Returns the one lure cached for this mouse; UpdatePos moves it onto the mouse's
			// first chunk before any fly can target it.
			var fakelure = self.getFakeLure();
			fakelure.UpdatePos();
			if (self.ropeAttatchedPos.HasValue)
			{
				// Only a mouse hanging from a rope lures flies. Each tick there is a 1-in-5
				// chance, or 1-in-21 while something holds the mouse, to pick one random fly in
				// the room.
				if (Random.value < 1f / (self.grabbedBy.Count == 0 ? 5 : 21) && self.room.fliesRoomAi != null && self.room.fliesRoomAi.flies.Count > 0)
				{
					Fly fly = self.room.fliesRoomAi.flies[Random.Range(0, self.room.fliesRoomAi.flies.Count)];
					// A fly is taken over if it has no active lure, or if the mouse is closer than
					// its current lure. The fly must also be within 800 units and have line of
					// sight to the mouse.
					if ((fly.AI.luredCounter == 0 || fly.AI.lure == null || Custom.DistLess(fly.firstChunk.pos, self.firstChunk.pos, Vector2.Distance(fly.firstChunk.pos, fly.AI.lure.firstChunk.pos))) && Custom.DistLess(fly.firstChunk.pos, self.firstChunk.pos, 800f) && self.room.VisualContact(fly.firstChunk.pos, self.firstChunk.pos))
					{
						fly.AI.lure = fakelure;
						// Random.Range on ints excludes the maximum, so the counter is raised to
						// at least 5–79 and is never shortened.
						fly.AI.luredCounter = Math.Max(fly.AI.luredCounter, Random.Range(5, 80));
					}
				}
			}
		}

		public class BetterMouseAI : MouseAI, IReactToSocialEvents, FriendTracker.IHaveFriendTracker
		{
			/// <summary>
			/// New ExtEnum entries, registered when the class is first used.
			/// </summary>
			public static readonly MouseAI.Behavior RetrieveGift = new("RetrieveGift", register: true);
			public static readonly CreatureCommunities.CommunityID LanternMiceCommunity = new("LanternMice", register: true);

			/// <summary>
			/// Mixes three sources of like, each weighted by its own strength. For example,
			/// community like 0.5 gives 0.15; with temp like 0 the value stays 0.15; with personal
			/// like 0.4 it becomes 0.15+(0.4−0.15)×0.4=0.25. If this player has a gift pending for
			/// the mouse, the result is remapped from −0.5..1 onto 0..1 with exponent 0.8, which
			/// lifts it.
			/// </summary>
			public float LikeOfPlayer(Tracker.CreatureRepresentation player)
			{
				if (player == null) return 0f;
				if (player.representedCreature == null) return 0f;
				if (player.representedCreature.state is not PlayerState playerState) return 0f;
				float communityLike = creature.world.game.session.creatureCommunities.LikeOfPlayer(creature.creatureTemplate.communityID, creature.world.RegionNumber, playerState.playerNumber);
				float tempLike = creature.state.socialMemory.GetTempLike(player.representedCreature.ID);
				float like = creature.state.socialMemory.GetLike(player.representedCreature.ID);
				float result = Mathf.Lerp(communityLike * 0.3f, tempLike, Mathf.Abs(tempLike));
				result = Mathf.Lerp(result, like, Mathf.Abs(like));
				if (friendTracker.giftOfferedToMe != null)
					if (friendTracker.giftOfferedToMe.owner == player.representedCreature.realizedCreature)
					{
						result = Custom.LerpMap(result, -0.5f, 1f, 0f, 1f, 0.8f);
					}
				return result;
			}
			/// <summary>
			/// A gift the mouse wants raises like by 1.2; any other gift raises it by 0.6.
			/// </summary>
			void FriendTracker.IHaveFriendTracker.GiftRecieved(SocialEventRecognizer.OwnedItemOnGround giftOfferedToMe)
			{
				bool wants = MouseWantstoEat(this, giftOfferedToMe.item);
				InfluenceLike(giftOfferedToMe.owner.abstractCreature, wants ? 1.2f : 0.6f);
			}
			/// <summary>
			/// Divides the amount by tamingDifficlty, which is 15. An amount of 1.2 adds 0.08 like
			/// and 0.12 temp like. For players, a tenth of the amount also goes to community like,
			/// always counted for player 0 in story sessions.
			/// </summary>
			private void InfluenceLike(AbstractCreature otherCreature, float amount)
			{
				SocialMemory.Relationship relationship = creature.realizedCreature.State.socialMemory.GetOrInitiateRelationship(otherCreature.ID);
				relationship.InfluenceLike(amount / friendTracker.tamingDifficlty);
				relationship.InfluenceTempLike(amount * 1.5f / friendTracker.tamingDifficlty);
				if (otherCreature.state is PlayerState state)
				{
					creature.world.game.session.creatureCommunities.InfluenceLikeOfPlayer(creature.creatureTemplate.communityID, creature.world.RegionNumber, (creature.world.game.session is StoryGameSession) ? 0 : state.playerNumber, amount / 10f, 0.2f, 0.5f);
				}
			}
			/// <summary>
			/// Fear always lowers like by the same amount before it raises fear and temp fear.
			/// </summary>
			private void InfluenceFear(AbstractCreature otherCreature, float amount)
			{
				SocialMemory.Relationship relationship = creature.realizedCreature.State.socialMemory.GetOrInitiateRelationship(otherCreature.ID);
				InfluenceLike(otherCreature, -amount);
				relationship.InfluenceFear(amount / friendTracker.tamingDifficlty);
				relationship.InfluenceTempFear(amount * 1.5f / friendTracker.tamingDifficlty);
			}


			/// <summary>
			/// Adds a friend tracker, which the base MouseAI does not add. The tracker does not
			/// follow the closest friend. The prey tracker is added to the utility comparer so that
			/// prey counts when choosing a behaviour.
			/// </summary>
			public BetterMouseAI(AbstractCreature creature, World world) : base(creature, world)
			{
				AddModule(new FriendTracker(this));
				friendTracker.tamingDifficlty = 15f;
				friendTracker.followClosestFriend = false;
				
				utilityComparer.AddComparedModule(preyTracker, null, 1f, 1.1f);
			}
			/// <summary>
			/// The object creature is who the event was done to. An offering to this mouse of an
			/// item it wants is recorded as the pending gift and nothing else is applied. Toward
			/// non-friends, offering a lantern mouse to a feared creature makes the mouse fear both
			/// giver and receiver, more so if it is the mouse being offered. Theft makes it fear
			/// the thief. Attacks on a feared creature raise like for the attacker, while attacks
			/// on a friend or on this mouse raise fear of the attacker.
			/// </summary>
			public void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
			{
				plugin?.Logger?.LogInfo("socialevent");
				CreatureTemplate.Relationship relationship = DynamicRelationship(objectCrit.abstractCreature);
				bool toMouse = objectCrit == mouse;
				bool afraid = relationship.type == CreatureTemplate.Relationship.Type.Afraid && !toMouse;
				bool friend = (!afraid && objectCrit.abstractCreature.creatureTemplate.communityID == LanternMiceCommunity) || toMouse;
				bool offering = ID == SocialEventRecognizer.EventID.ItemOffering;
				bool moving = ID == SocialEventRecognizer.EventID.LethalAttack || ID == SocialEventRecognizer.EventID.LethalAttackAttempt || ID == SocialEventRecognizer.EventID.NonLethalAttack || ID == SocialEventRecognizer.EventID.NonLethalAttackAttempt || ID == SocialEventRecognizer.EventID.Killing;

				if (toMouse && offering)
				{
					plugin?.Logger?.LogInfo("Ack Offering");
					if (MouseWantstoEat(this, involvedItem))
					{
						plugin?.Logger?.LogInfo("Going to get Offering");
						// Stores the recognizer's ownership record for the item; Grabifshould and
						// the Update patches read the gift from it.
						friendTracker.giftOfferedToMe = involvedItem.room.socialEventRecognizer.ItemOwnership(involvedItem);
						return;
					}
				}

				if (!friend)
				{
					if (offering && afraid && involvedItem is LanternMouse)
					{
						InfluenceFear(subjectCrit.abstractCreature, involvedItem == mouse? 0.6f : 0.45f);
						InfluenceFear(objectCrit.abstractCreature, involvedItem == mouse ? 0.6f : 0.45f);
					}
					else if (ID == SocialEventRecognizer.EventID.Theft) InfluenceFear(subjectCrit.abstractCreature, involvedItem == mouse ? 0.7f : 0.45f);

				}
				if (moving)
				{
					if (afraid) InfluenceLike(subjectCrit.abstractCreature, 0.6f);
					else if (friend) InfluenceFear(subjectCrit.abstractCreature, 0.45f);
				}
			}

			public static void hook()
			{
				// Passes straight through to the original method.
				On.MouseAI.IUseARelationshipTracker_ModuleToTrackRelationship += (orig, self, relationship) =>
				{
					return orig(self, relationship);
				};
				// Only affects BetterMouseAI and slugcats. Like above 0.25 makes the mouse ignore
				// the slugcat. Any other value reaches the Afraid branch, because such values are
				// always below 0.5. Intensity is |like−0.5|/1.5: like 0 gives about 0.33, like −1
				// gives 1, and like 0.25 gives about 0.17.
				On.MouseAI.IUseARelationshipTracker_UpdateDynamicRelationship += (orig, self, dRelation) =>
				{
					var result = orig(self, dRelation);
					if (self is not BetterMouseAI self_) return result;
					if (dRelation == null) return result;
					if (dRelation.trackerRep.representedCreature.creatureTemplate.type == CreatureTemplate.Type.Slugcat)
					{
						float like = self_.LikeOfPlayer(dRelation.trackerRep);
						if (like > 0.25f)
						{
							return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
						}
						if (like < 0.5f)
						{
							float intensity = Mathf.Clamp(Mathf.Abs(like - 0.5f) / 1.5f, 0f, 1f);
							return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Afraid, intensity);
						}
					}
					return result;
				};
				IL.MouseAI.Update += (context) =>
				{
					try
					{
						var c = new ILCursor(context);
						plugin?.Logger.LogInfo("IL1");
						// Matches the test of whether behavior equals Idle. MoveAfterLabels makes
						// branches that jumped to that test also run the injected code.
						c.GotoNext(MoveType.Before,
							x => x.MatchLdarg(0),
							x => x.MatchLdfld<MouseAI>("behavior"),
							x => x.MatchLdsfld<MouseAI.Behavior>("Idle"),
							x => x.Match(OpCodes.Call),
							x => x.Match(OpCodes.Brfalse)
							);
						c.MoveAfterLabels();
						plugin?.Logger.LogInfo("IL1 Done");
						c.Emit(OpCodes.Ldarg_0);
						c.Emit(OpCodes.Ldloc_0);
						// Slowly evens out temporary likes and fears. A held object with a known
						// den selects ReturnPrey at utility 1. A wanted gift with fear below 0.7
						// then selects RetrieveGift at 0.7, and because it comes later it wins
						// when both apply.
						c.EmitDelegate<Action<MouseAI, AIModule>>((self, module) =>
						{
							try
							{
								if (self is not BetterMouseAI mouse)
								{
									plugin?.Logger.LogError(new Exception("IL hook didn't recieve BetterMouseAI."));
									return;
								}
								PhysicalObject giftOfferedToMe = self.friendTracker.giftOfferedToMe?.item;
								self.mouse.State.socialMemory.EvenOutAllTemps(0.0005f);
								if (self.mouse.grasps[0] != null && self.denFinder.GetDenPosition() != null)
								{
									self.behavior = MouseAI.Behavior.ReturnPrey;
									self.currentUtility = 1f;
								}
								if (giftOfferedToMe != null && MouseWantstoEat(self, giftOfferedToMe) && self.fear < 0.7)
								{
									mouse.behavior = RetrieveGift;
									self.currentUtility = 0.7f;
								}

							}
							catch (Exception ex)
							{
								plugin?.Logger.LogError(ex);
							}
						});
						// The second delegate runs just before wantToSleep is set to true and
						// steers the behaviours chosen above.
						c.GotoNext(MoveType.Before,
							x => x.MatchLdarg(0),
							x => x.MatchLdcI4(1),
							x => x.MatchStfld<MouseAI>("wantToSleep")
							);
						c.Emit(OpCodes.Ldarg_0);
						c.Emit(OpCodes.Ldloc_0);
						c.EmitDelegate<Action<MouseAI, AIModule>>((self, module) =>
						{
							try
							{
								var mouse = self as BetterMouseAI;
								PhysicalObject giftOfferedToMe = self.friendTracker.giftOfferedToMe?.item;
								if (mouse == null)
								{
									plugin?.Logger.LogError(new Exception("IL hook didn't recieve BetterMouseAI."));
									return;
								}
								if (mouse.behavior == RetrieveGift)
								{
									// Speed eases toward 0.25, then toward a speed set by fear:
									// with fear 0 it moves 5% toward 0.5, and with fear 1 it moves
									// 8% toward 1. Detaching the rope lets the mouse move.
									mouse.mouse.runSpeed = Mathf.Lerp(mouse.mouse.runSpeed, 0.25f, 0.05f);
									if (giftOfferedToMe != null) self.SetDestination(giftOfferedToMe.abstractPhysicalObject.pos);
									mouse.mouse.runSpeed = Mathf.Lerp(mouse.mouse.runSpeed, Mathf.Lerp(0.5f, 1f, mouse.fear), Mathf.Lerp(0.05f, 0.08f, mouse.fear));
									self.mouse.DetatchRope();
								}
								if (mouse.behavior == MouseAI.Behavior.ReturnPrey)
								{
									self.fear = Mathf.Lerp(self.fear, Mathf.Pow(self.threatTracker.Panic, 0.7f), 0.5f);
									if (self.denFinder.GetDenPosition().HasValue)
									{
										mouse.mouse.runSpeed = Mathf.Lerp(mouse.mouse.runSpeed, Mathf.Lerp(0.5f, 1f, mouse.fear), Mathf.Lerp(0.05f, 0.08f, mouse.fear));
										self.mouse.DetatchRope();
										WorldCoordinate? denPosition = self.denFinder.GetDenPosition();
										if (denPosition.HasValue)
											self.creature.abstractAI.SetDestination(denPosition.GetValueOrDefault());
									}
								}
								else if (mouse.behavior == MouseAI.Behavior.Idle && self.creature.abstractAI.destination == self.denFinder.GetDenPosition())
								{
									mouse.SetDestination(mouse.creature.pos);
								}
							}
							catch (Exception ex)
							{
								plugin?.Logger.LogError(ex);
							}
						});
						// The next two StaticRelationship calls are each replaced with a delegate
						// that takes the same two stack arguments and returns DynamicRelationship,
						// falling back to the static result if that throws. If a match is missing,
						// the exception is logged and earlier edits remain.
						for (int i = 0; i < 2; i++) { 
						c.GotoNext(MoveType.Before,
							x => x.MatchCall<ArtificialIntelligence>("StaticRelationship")
						);

						c.Remove();
						c.EmitDelegate<Func<MouseAI, AbstractCreature, CreatureTemplate.Relationship>>((self, rep) =>
						{
							try
							{
								return self.DynamicRelationship(rep);
							}
							catch (Exception ex)
							{
								plugin?.Logger.LogError(ex);
								return self.StaticRelationship(rep);
							}
						});
						}
					}
					catch (Exception ex)
					{
						plugin?.Logger.LogError(ex);
					}
				};
			}
		}
	}

	/// <summary>
	/// A FlyLure built without an abstract object. It only follows another object's room and
	/// first-chunk position, so flies can be aimed at something that is not a real lure.
	/// </summary>
	internal class FakeLure : FlyLure
	{
		private PhysicalObject actuallure;

		public FakeLure(PhysicalObject actuallure) : base(null, null)
		{
			this.actuallure = actuallure;
			this.room = actuallure.room;
		}

		public void UpdatePos()
		{
			this.room = actuallure.room;
			// Shifts the position history before moving, so lastPos and lastLastPos trail the new
			// position; velocity is zeroed because the position is set directly.
			base.bodyChunks[0].lastLastPos = base.bodyChunks[0].lastPos;
			base.bodyChunks[0].lastPos = base.bodyChunks[0].pos;
			base.bodyChunks[0].pos = actuallure.bodyChunks[0].pos;
			base.bodyChunks[0].vel = Vector2.zero;
		}
	}
	internal static class FakeLureExtension
	{
		/// <summary>
		/// Holds one lure per object, made on first request. Entries disappear once their key
		/// object is no longer referenced.
		/// </summary>
		private static ConditionalWeakTable<PhysicalObject, FakeLure> fakelures = new ConditionalWeakTable<PhysicalObject, FakeLure>();
		public static FakeLure getFakeLure(this PhysicalObject obj) => fakelures.GetValue(obj, _ => new FakeLure(obj));
	}

}
