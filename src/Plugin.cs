/*
 * Gives slugcats a birdlike look by hooking PlayerGraphics. The constructor hook decides per
 * graphics object whether it is feathered and stores a BirdGraphicsData in a weak table.
 * InitiateSprites appends feather, eye and beak sprites, tagging the first of each group through
 * its data field, and AddToContainer, ApplyPalette and DrawSprites find them again by tag. Update
 * steps feather springs and beak state each tick, keeping previous values that DrawSprites blends
 * with timeStacker. The options object is created in OnModsInit and must exist before any
 * PlayerGraphics is constructed.
 */
using System;

using UnityEngine;
using System.Runtime.CompilerServices;

namespace Birdlike;

/// <summary>
/// The same MOD_ID also registers the options interface in OnModsInit.
/// </summary>
[BepInEx.BepInPlugin(MOD_ID, "Bird Skin", "0.1.0")]
public class Plugin : BepInEx.BaseUnityPlugin
{
    public const string MOD_ID = "telvarex.birdlike";

    /// <summary>
    /// Per-graphics state: the feather rest layout, generated once, plus spring state and beak flip
    /// and open values, each with a previous-tick copy for interpolation.
    /// </summary>
    class BirdGraphicsData
    {
        public Feather[] feathers;
        public float beakFlip, lastBeakFlip, beakOpen, lastBeakOpen;
        public FeatheredSettings settings;

        /// <summary>
        /// Lays feathers out in left and right pairs up the body: even indices go to the negative
        /// side and odd ones to the positive side, and pair index i/2 gives h from 0 up to 14/14 =
        /// 1 at i = 28 and 29.
        /// </summary>
        public BirdGraphicsData(FeatheredSettings settings)
        {
            this.settings = settings;
            feathers = new Feather[_feathers];
            for (var i = 0; i < _feathers; i++)
            {
                var xflip = (i % 2 == 0) ? (-1f) : 1f;
                var h = (i / 2) / 14f;
                var feather = new Feather();
                // The width factor 6h(1-h) is 0 at both ends and 1.5 at h = 0.5. With
                // InnerWidthRandom at its default of 0 the Lerp returns 1, so at h = 0.5 on the
                // negative side the root x is -1 * 5 * 1.5 = -7.5.
                feather.localPos.x = Mathf.Lerp(1f, UnityEngine.Random.value, settings.InnerWidthRandom) * xflip * settings.InnerWidth * (6f * h * (1f - h));
                // Root y runs from HeightOffset to InnerHeight + HeightOffset (3 to 24 by
                // default), in units later scaled so that 17 equals the body length.
                feather.localPos.y = h * settings.InnerHeight + settings.HeightOffset;
                feather.localEndPos = feather.localPos;
                // The tip is the root plus three terms: random jitter that shrinks from 2 to 0.5
                // times OuterRandom going up, an outward bump like the root's, and a droop. The
                // droop factor (1+h)(1-h) is 1 at h = 0 and 0 at h = 1, so low feathers hang about
                // 20 units while top ones only rise by OuterHeightOffset.
                feather.localEndPos += UnityEngine.Random.insideUnitCircle * (2f - 1.5f * h) * settings.OuterRandom +
                    new Vector2((settings.OuterWidth * 6f * h * (1f - h) + settings.OuterWidthRandom * UnityEngine.Random.value) * xflip,
                    -settings.OuterDroop * (1f + h) * (1f - h) + settings.OuterHeightOffset);
                // Feathers above TopFluffStart have their tip turned around the root, ramping from
                // no turn at TopFluffStart to TopFluffAngle at h = 1. xflip makes the two sides
                // turn in opposite directions.
                if (h > settings.TopFluffStart)
                {
                    feather.localEndPos = RWCustom.Custom.RotateAroundVector(feather.localEndPos, 
                        feather.localPos, Mathf.InverseLerp(settings.TopFluffStart, 1f, h) * -1f * settings.TopFluffAngle * xflip);
                }
                // Stiffness falls between StiffnessMin and StiffnessMax, and a StiffnessPower
                // above 1 pushes values toward the minimum.
                feather.stiffness = Mathf.Lerp(settings.StiffnessMin, settings.StiffnessMax, 
                    Mathf.Pow(UnityEngine.Random.value, settings.StiffnessPower));
                feathers[i] = feather;
            }
        }
    }

    /// <summary>
    /// Tuning values for feather layout and motion; the constructor hook always creates an instance
    /// with these defaults.
    /// </summary>
    public class FeatheredSettings
    {
        public float InnerWidth = 5f, InnerHeight = 21f, InnerWidthRandom = 0f, HeightOffset = 3f;
        public float TopFluffStart = 0.8f, TopFluffAngle = 45f;
        public float StiffnessMin = 0.1f, StiffnessMax = 1f, StiffnessPower = 1f;
        public float OuterRandom = 1f, OuterWidth = 7f, OuterWidthRandom = 1.5f, OuterDroop = 20f, OuterHeightOffset = 2f;
        public float FollowVelocity = 0f;
        /// <summary>
        /// DrawSprites reads this as the snap start angle, snap end angle, blend at start and blend
        /// at end. Index 1 also bounds the range in which snapping applies at all.
        /// </summary>
        public float[] FaceSnapMap = new[] { 15f, 45f, 0.7f, 0f };
    }

    /// <summary>
    /// A mutable struct held in an array, so Update and DrawSprites change elements through ref
    /// locals; changing a copied element would leave the array as it was.
    /// </summary>
    public struct Feather
    {
        public Vector2 localPos, localEndPos, endVel, endPos, lastEndPos;
        public float stiffness;
    }

    /// <summary>
    /// Sets both the array length and the sprite count. The constructor divides the pair index by a
    /// fixed 14, so with more than 30 feathers h would run past 1.
    /// </summary>
    private const int _feathers = 30;
    /// <summary>
    /// A weak table keyed by graphics object, so an entry goes away with its PlayerGraphics. Most
    /// hooks treat membership in it as the test for being feathered.
    /// </summary>
    private static readonly ConditionalWeakTable<PlayerGraphics, BirdGraphicsData> _featheredData
        = new ConditionalWeakTable<PlayerGraphics, BirdGraphicsData>();
    /// <summary>
    /// Marker objects that are compared only by reference. Each one is put in the data field of the
    /// first sprite of a group, so FindSprite can still locate the group after the sprite array has
    /// grown.
    /// </summary>
    private static readonly object _firstEye = new object(),
        _firstBeak = new object(), _firstFeather = new object();

    public Config config;

    public void Awake()
    {
        On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        On.PlayerGraphics.Reset += PlayerGraphics_Reset;
        On.Player.BiteEdibleObject += Player_BiteEdibleObject;
        On.PlayerGraphics.Update += PlayerGraphics_Update;
        On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
        On.PlayerGraphics.ApplyPalette += PlayerGraphics_ApplyPalette;
        On.PlayerGraphics.ctor += PlayerGraphics_ctor;
        On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
        On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
    }

    /// <summary>
    /// Runs the game's mod init first, then creates and registers the options. Any exception is
    /// logged instead of thrown.
    /// </summary>
    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);

        try
        {
            MachineConnector.SetRegisteredOI(MOD_ID, config = new());
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// After the game's reset, the beak is closed and every feather tip is collapsed onto the main
    /// body chunk with no velocity, so the springs pull the tips back out on the following updates.
    /// </summary>
    void PlayerGraphics_Reset(On.PlayerGraphics.orig_Reset orig, PlayerGraphics self)
    {
        orig(self);

        if (_featheredData.TryGetValue(self, out var birdData))
        {
            birdData.beakOpen = 0f;
            for (var i = 0; i < _feathers; i++)
            {
                birdData.feathers[i].endVel = Vector2.zero;
                birdData.feathers[i].lastEndPos = self.player.mainBodyChunk.pos;
                birdData.feathers[i].endPos = self.player.mainBodyChunk.pos;
            }
        }
    }

    /// <summary>
    /// After any bite the beak is set straight to 8, and Update then eases it back toward its
    /// target, which gives a short chomp.
    /// </summary>
    private void Player_BiteEdibleObject(On.Player.orig_BiteEdibleObject orig, Player self, bool eu)
    {
        orig(self, eu);

        // The graphics module may be null or of another type, so the cast is checked before the
        // table lookup.
        var g = self.graphicsModule as PlayerGraphics;
        if (g != null && _featheredData.TryGetValue(g, out var birdData))
        {
            birdData.beakOpen = 8f;
        }
    }

    /// <summary>
    /// Steps each feather tip as a damped spring toward its rest position on the current tick's
    /// body, then updates the beak flip and opening targets.
    /// </summary>
    void PlayerGraphics_Update(On.PlayerGraphics.orig_Update orig, PlayerGraphics self)
    {
        orig(self);

        if (_featheredData.TryGetValue(self, out var birdData))
        {
            var settings = birdData.settings;
            // Maps the breath phase to a 0-to-1 sine wave.
            var num = 0.5f + 0.5f * Mathf.Sin(self.breath * Mathf.PI * 2f);
            var drawPositions0 = self.drawPositions[0, 0];
            var drawPositions1 = self.drawPositions[1, 0];
            var headPosition = self.head.pos;
            var lookPosition = self.lookDirection * 3f * (1f - self.player.sleepCurlUp);
            // At an aerobicLevel above 0.5 the front body point pulses along the body axis with
            // the breath; the same pulse feeds the feather roots below.
            if (self.player.aerobicLevel > 0.5f)
            {
                drawPositions0 += RWCustom.Custom.DirVec(drawPositions1, drawPositions0)
                    * Mathf.Lerp(-1f, 1f, num)
                    * Mathf.InverseLerp(0.5f, 1f, self.player.aerobicLevel)
                    * 0.5f;
                headPosition -= RWCustom.Custom.DirVec(drawPositions1, drawPositions0) 
                    * Mathf.Lerp(-1f, 1f, num)
                    * Mathf.Pow(Mathf.InverseLerp(0.5f, 1f, self.player.aerobicLevel), 1.5f)
                    * 0.75f;
            }
            if (self.player.sleepCurlUp > 0f)
            {
                headPosition.y += 1f * self.player.sleepCurlUp;
                headPosition.x += Mathf.Sign(drawPositions0.x - drawPositions1.x) * 2f * self.player.sleepCurlUp;
                lookPosition.y -= 2f * self.player.sleepCurlUp;
                lookPosition.x -= 4f * Mathf.Sign(drawPositions0.x - drawPositions1.x) * self.player.sleepCurlUp;
            }
            // unitVec points from the rear body point to the front one, and perVec, its negated
            // perpendicular, is the sideways axis for feather x offsets.
            var unitVec = RWCustom.Custom.DirVec(drawPositions1, drawPositions0);
            Vector2 perVec = -RWCustom.Custom.PerpendicularVector(unitVec);
            for (var i = 0; i < _feathers; i++)
            {
                ref var feather = ref birdData.feathers[i];
                // Local y is scaled so that 17 units span the current body length, so the feathers
                // stretch with the body, while local x stays in raw units.
                var drawPos = perVec * feather.localPos.x + unitVec * feather.localPos.y / 17f * Vector2.Distance(drawPositions1, drawPositions0) + drawPositions1;
                var endPos = feather.localEndPos - feather.localPos;
                endPos = perVec * endPos.x + unitVec * endPos.y + drawPos;
                // A zero endPos marks a tip that has never been stepped, so it snaps to its target
                // instead of springing in from the origin.
                if (feather.endPos == default)
                {
                    feather.endPos = endPos;
                    feather.lastEndPos = endPos;
                }
                else
                {
                    feather.lastEndPos = feather.endPos;
                    // The velocity gains 35 to 50 percent of the gap to the target, depending on
                    // stiffness.
                    feather.endVel += (endPos - feather.endPos) * Mathf.Lerp(0.35f, 0.5f, feather.stiffness);
                    // damping is the weight kept from the old velocity: 0.8 in air and 0.4 when
                    // fully submerged, then scaled down to half for the stiffest feathers. The
                    // remaining share blends toward body velocity times FollowVelocity, which
                    // defaults to 0, so by default that share simply decays.
                    var damping = Mathf.Lerp(0.8f, 0.4f, self.player.Submersion) * Mathf.Lerp(1f, 0.5f, feather.stiffness);
                    feather.endVel = Vector2.Lerp(settings.FollowVelocity * Vector2.Lerp(self.player.bodyChunks[0].vel,
                        self.player.bodyChunks[1].vel, feather.localPos.y / 17f), feather.endVel, damping);
                    feather.endVel.y -= self.player.EffectiveRoomGravity * 0.4f;
                    // Speed is capped at 10 and the tip's distance from its target at 20, so a
                    // sudden jump in body position can never leave a feather longer than 20 units
                    // past its rest tip.
                    feather.endVel = Vector2.ClampMagnitude(feather.endVel, 10f);
                    feather.endPos += feather.endVel;
                    feather.endPos = endPos + Vector2.ClampMagnitude(feather.endPos - endPos, 20f);
                }
            }
            birdData.lastBeakFlip = birdData.beakFlip;
            // beakFlip eases toward the player's facing direction. DrawSprites uses its sign to
            // mirror the beak and its size to squeeze the eyes.
            birdData.beakFlip = RWCustom.Custom.LerpAndTick(birdData.beakFlip, self.player.flipDirection, 0.2f, 0.1f);
            birdData.lastBeakOpen = birdData.beakOpen;

            // The target opening comes from three sources. A swallow or regurgitate counter
            // between 45 and 85 maps to 0 to 5, so 65 gives 2.5. Exhaustion raises the target to
            // at least 1.5, and an extended tongue sets it to 7.
            var num2 = Mathf.InverseLerp(45f, 85f, self.player.swallowAndRegurgitateCounter) * 5f;
            if (self.player.exhausted || self.player.lungsExhausted)
            {
                num2 = Math.Max(num2, 1.5f);
            }
            if (self.player.tongue != null)
            {
                if (self.player.tongue.Free || self.player.tongue.Attached)
                {
                    num2 = 7f;
                }
            }
            birdData.beakOpen = RWCustom.Custom.LerpAndTick(birdData.beakOpen, num2, 0.1f, 0.5f);
        }
    }

    /// <summary>
    /// After the game's handling, moves the added sprites into the given container, or Midground
    /// when it is null, in the order feathers, eyes, then beak.
    /// </summary>
    void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        orig(self, sLeaser, rCam, newContatiner);

        var firstEye = FindSprite(sLeaser, _firstEye);
        var firstBeak = FindSprite(sLeaser, _firstBeak);
        var firstFeather = FindSprite(sLeaser, _firstFeather);
        // Stops whenever any tagged group is missing, for example for graphics that are not
        // feathered.
        if (firstEye == -1 || firstBeak == -1 || firstFeather == -1)
        {
            return;
        }
        newContatiner ??= rCam.ReturnFContainer("Midground");
        for (var i = 0; i < _feathers; i++)
        {
            newContatiner.AddChild(sLeaser.sprites[firstFeather + i]);
        }
        for (var i = 0; i < 6; i++)
        {
            newContatiner.AddChild(sLeaser.sprites[firstEye + i]);
        }
        for (var i = 0; i < 2; i++)
        {
            newContatiner.AddChild(sLeaser.sprites[firstBeak + i]);
        }
    }

    /// <summary>
    /// Colors feathers, beak and eye rings with the body color darkened 95 percent toward the
    /// palette black. Eye whites get the body color, and pupils get a brightened, more saturated
    /// copy of it.
    /// </summary>
    void PlayerGraphics_ApplyPalette(On.PlayerGraphics.orig_ApplyPalette orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        orig(self, sLeaser, rCam, palette);

        if (_featheredData.TryGetValue(self, out var birdData))
        {
            // Slugpups, when that content is enabled, take their shortcut color; every other
            // player takes the character color.
            var color = ((ModManager.MSC && self.player.SlugCatClass == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Slugpup) ?
                self.player.ShortCutColor() :
                PlayerGraphics.SlugcatColor(self.CharacterForColor));
            var featherBaseColor = color;
            var featherEyeColor = JollyCoop.JollyCustom.RGB2HSL(color);
            featherEyeColor.saturation = Math.Min(featherEyeColor.saturation * 5f, 1f);
            // Lightness is multiplied by 5 but capped at halfway to white: 0.3 becomes min(1.5,
            // 0.65) = 0.65.
            featherEyeColor.lightness = Math.Min(featherEyeColor.lightness * 5f, Mathf.Lerp(featherEyeColor.lightness, 1f, 0.5f));
            var featherColor = Color.Lerp(featherBaseColor, palette.blackColor, 0.95f);
            // A body with luminance below 0.2 counts as dark, and its eye whites become a pale
            // tint of the brightened color instead; pure black has luminance 0.
            if (0.2126f * color.r + 0.7152f * color.g + 0.0722f * color.b < 0.2f)
            {
                featherBaseColor = Color.Lerp(featherEyeColor.rgb, Color.white, 0.8f);
            }
            // The game's sprites 0 through 9 also take the darkened feather color.
            for (var i = 0; i < 10; i++)
            {
                if (i == 10 || i == 11)
                    continue;
                sLeaser.sprites[i].color = featherColor;
            }
            var featherStart = FindSprite(sLeaser, _firstFeather);
            for (var i = 0; i < _feathers; i++)
            {
                sLeaser.sprites[featherStart + i].color = featherColor;
            }
            var beakStart = FindSprite(sLeaser, _firstBeak);
            for (var i = 0; i < 2; i++)
            {
                sLeaser.sprites[i + beakStart].color = featherColor;
            }
            var eyeStart = FindSprite(sLeaser, _firstEye);
            // Eyes come in groups of three sprites: ring, white and pupil.
            for (var i = 0; i < 2; i++)
            {
                sLeaser.sprites[eyeStart + i * 3].color = featherColor;
                sLeaser.sprites[eyeStart + i * 3 + 1].color = featherBaseColor;
                sLeaser.sprites[eyeStart + i * 3 + 2].color = featherEyeColor.rgb;
            }
        }
    }

    /// <summary>
    /// Being feathered is decided once per graphics object, so a later change to the settings only
    /// affects graphics created afterwards.
    /// </summary>
    void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow)
    {
        orig(self, ow);

        if (config.IsFeathered(self.player))
        {
            var birdData = new BirdGraphicsData(new());
            _featheredData.Add(self, birdData);
            for (var i = 0; i < self.tail.Length; i++)
            {
                // Tail radius grows quadratically from 1 on the first segment to 4 on the last.
                // With four segments num is 0, 1/3, 2/3 and 1, giving radii of 1, 1.33, 2.33 and
                // 4.
                var num = i / (self.tail.Length - 1f);
                var tailSegment = self.tail[i];
                tailSegment.rad = num * num * 3f + 1f;
                tailSegment.connectionRad *= 0.5f;
            }
        }
    }

    /// <summary>
    /// Runs after the game's drawing, overriding some of its body sprites and placing the added
    /// ones. Every position is a last-tick and current-tick pair blended by timeStacker.
    /// </summary>
    void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        orig(self, sLeaser, rCam, timeStacker, camPos);

        if (_featheredData.TryGetValue(self, out var birdData))
        {
            var settings = birdData.settings;
            var flip = Mathf.Lerp(birdData.lastBeakFlip, birdData.beakFlip, timeStacker);
            var beakOpen = Mathf.Lerp(birdData.lastBeakOpen, birdData.beakOpen, timeStacker);
            var tongueOut = self.player.tongue != null && (self.player.tongue.Free || self.player.tongue.Attached);

            // These overrides are applied every frame after orig, so they take precedence over
            // what the game's drawing set.
            sLeaser.sprites[9].isVisible = false;

            ((FFacetElementNode)sLeaser.sprites[3]).SetElementByName("BodyA");
            // The scale is multiplied rather than assigned, narrowing whatever width the game set
            // this frame to 80 percent.
            sLeaser.sprites[0].scaleX *= 0.8f;
            sLeaser.sprites[1].scaleX *= 0.8f;
            sLeaser.sprites[3].scaleX *= 1f;

            var aoeCircle = sLeaser.sprites[4];
            // Keeps the sign of scaleX, which is the facing, while fixing the size at 1.3, then
            // shifts the sprite 3 units along its own local up axis.
            aoeCircle.scaleX = Mathf.Sign(aoeCircle.scaleX) * 1.3f;
            aoeCircle.scaleY = 1.3f;
            if (aoeCircle.container != null)
            {
                aoeCircle.SetPosition(aoeCircle.LocalToOther(new(0f, 3f), aoeCircle.container));
            }

            var breathCycle = 0.5f + 0.5f * Mathf.Sin(Mathf.Lerp(self.lastBreath, self.breath, timeStacker) * Mathf.PI * 2f);
            var drawPositions0 = Vector2.Lerp(self.drawPositions[0, 1], self.drawPositions[0, 0], timeStacker);
            var drawPositions1 = Vector2.Lerp(self.drawPositions[1, 1], self.drawPositions[1, 0], timeStacker);
            var headPosition = Vector2.Lerp(self.head.lastPos, self.head.pos, timeStacker);
            var lookPosition = Vector2.Lerp(self.lastLookDir, self.lookDirection, timeStacker) * 3f * (1f - self.player.sleepCurlUp);
            if (self.player.aerobicLevel > 0.5f)
            {
                drawPositions0 += RWCustom.Custom.DirVec(drawPositions1, drawPositions0) * Mathf.Lerp(-1f, 1f, breathCycle) * Mathf.InverseLerp(0.5f, 1f, self.player.aerobicLevel) * 0.5f;
                headPosition -= RWCustom.Custom.DirVec(drawPositions1, drawPositions0) * Mathf.Lerp(-1f, 1f, breathCycle) * Mathf.Pow(Mathf.InverseLerp(0.5f, 1f, self.player.aerobicLevel), 1.5f) * 0.75f;
            }
            if (self.player.sleepCurlUp > 0f)
            {
                headPosition.y += 1f * self.player.sleepCurlUp;
                headPosition.x += Mathf.Sign(drawPositions0.x - drawPositions1.x) * 2f * self.player.sleepCurlUp;
                lookPosition.y -= 2f * self.player.sleepCurlUp;
                lookPosition.x -= 4f * Mathf.Sign(drawPositions0.x - drawPositions1.x) * self.player.sleepCurlUp;
            }
            var headAngle = RWCustom.Custom.AimFromOneVectorToAnother(Vector2.Lerp(drawPositions1, drawPositions0, 0.5f), headPosition);
            var firstEye = FindSprite(sLeaser, _firstEye);
            var unitVec = RWCustom.Custom.DirVec(drawPositions1, drawPositions0);
            var headUpVec = -RWCustom.Custom.PerpendicularVector(unitVec);
            Vector2 headForwardVec = unitVec, headFacingVec = headUpVec;
            // When crawling with the head within 15 units of the rear body point's height, the
            // forward and facing axes swap, forward is turned to point upward, and flip is forced
            // to 1 for a side-on face.
            if (self.player.bodyMode == Player.BodyModeIndex.Crawl && Mathf.Abs(drawPositions1.y - headPosition.y) < 15f)
            {
                headForwardVec = headUpVec;
                headFacingVec = unitVec;
                if (headForwardVec.y < 0f)
                    headForwardVec *= -1f;
                flip = 1f;
            }
            else if (self.player.bodyMode == Player.BodyModeIndex.CorridorClimb)
            {
                flip = 1f;
            }
            // When the facing is within FaceSnapMap[1] (45 by default) degrees of horizontal, it
            // is slerped toward pure horizontal, and forward toward pure vertical. LerpMap gives
            // 0.7 at 15 degrees off level and 0 at 45, so 30 degrees gives 0.35.
            var upDownAngle = Vector2.Angle(Vector2.up, headFacingVec);
            if (Mathf.Abs(upDownAngle - 90f) < settings.FaceSnapMap[1])
            {
                var map = settings.FaceSnapMap;
                var slerp = RWCustom.Custom.LerpMap(Mathf.Abs(upDownAngle - 90f), map[0], map[1], map[2], map[3]);
                headFacingVec = Vector3.Slerp(headFacingVec, new(Mathf.Sign(headFacingVec.x), 0), slerp);
                headForwardVec = Vector3.Slerp(headForwardVec, new(0, Mathf.Sign(headForwardVec.y)), slerp);
            }
            // Circle20 sprites are scaled by size/20, so the 7-unit ring uses a scale of 0.35. A
            // blink flattens the white to 4 by 1.5 and hides the pupil.
            var ringSize = 7f;
            var eyesize = new Vector2(5.5f, 5.5f);
            if (self.blink > 0)
            {
                eyesize = new(4f, 1.5f);
            }
            for (var i = 0; i < 2; i++)
            {
                var side = (i == 0) ? (-1f) : 1f;
                // flip is the smoothed facing; eyes squeeze toward each other to 0.75 spread when
                // seen from the side.
                side *= Mathf.Sign(flip) * (1f - 0.25f * Mathf.Abs(flip));
                // Both eyes sit 3 units forward of the head and 7 units to either side along the
                // facing axis, scaled by the squeeze factor.
                var eyePos = headPosition + headForwardVec * 3f + headFacingVec * 7f * side - camPos;
                sLeaser.sprites[firstEye + i * 3].scale = ringSize / 20f;
                sLeaser.sprites[firstEye + i * 3].SetPosition(eyePos);
                sLeaser.sprites[firstEye + i * 3 + 1].scaleX = eyesize.x / 20f;
                sLeaser.sprites[firstEye + i * 3 + 1].scaleY = eyesize.y / 20f;
                sLeaser.sprites[firstEye + i * 3 + 1].SetPosition(eyePos - headForwardVec * (self.blink > 0 ? 2 : 0));
                // Eye whites are moved onto pixel centers (floor + 0.5).
                sLeaser.sprites[firstEye + i * 3 + 1].x = Mathf.Floor(sLeaser.sprites[firstEye + i * 3 + 1].x) + 0.5f;
                sLeaser.sprites[firstEye + i * 3 + 1].y = Mathf.Floor(sLeaser.sprites[firstEye + i * 3 + 1].y) + 0.5f;
                sLeaser.sprites[firstEye + i * 3 + 2].scale = 0.175f;
                sLeaser.sprites[firstEye + i * 3 + 2].isVisible = self.blink <= 0;
                sLeaser.sprites[firstEye + i * 3 + 2].SetPosition(eyePos + Vector2.ClampMagnitude(lookPosition, 1f) * 0.75f);
                // The eye white turns with the head only while the player is unconscious.
                sLeaser.sprites[firstEye + i * 3 + 1].rotation = self.player.Consious ? 0 : headAngle;
            }

            var firstFeather = FindSprite(sLeaser, _firstFeather);
            for (var i = 0; i < _feathers; i++)
            {
                var s = sLeaser.sprites[firstFeather + i];
                ref var feather = ref birdData.feathers[i];
                // The root is computed from the interpolated body points the same way Update
                // computes it. The sprite is anchored at its bottom center on the root, aimed at
                // the tip and stretched to reach it.
                var offset = headUpVec * feather.localPos.x + unitVec * feather.localPos.y / 17f * Vector2.Distance(drawPositions1, drawPositions0) + drawPositions1;
                var otherEnd = Vector2.Lerp(feather.lastEndPos, feather.endPos, timeStacker);
                // A zero tip means Update has not stepped this feather yet, so the rest tip is
                // used instead.
                if (otherEnd == default)
                {
                    otherEnd = feather.localEndPos - feather.localPos;
                    otherEnd = headUpVec * otherEnd.x + unitVec * otherEnd.y + offset;
                }
                s.SetPosition(offset - camPos);
                s.rotation = RWCustom.Custom.AimFromOneVectorToAnother(offset, otherEnd);
                s.height = Vector2.Distance(offset, otherEnd);
                // Sprites are mirrored by the side of the rest tip.
                s.scaleX = feather.localEndPos.x > 0f ? 1f : -1f;
            }

            var firstBeak = FindSprite(sLeaser, _firstBeak);
            var beak = sLeaser.sprites[firstBeak] as TriangleMesh;
            var beakBottom = sLeaser.sprites[firstBeak + 1] as TriangleMesh;
            // The beak points along the facing axis, or toward the tongue while it is out. During
            // corridor climbing it points forward and stays closed. It is scaled by flip, and
            // lookPosition adds up to 6 units before the whole vector is clamped to 20.
            var beakVec = headFacingVec;
            if (tongueOut)
            {
                var vec = Vector2.Lerp(self.player.tongue.lastPos, self.player.tongue.pos, timeStacker) - headPosition;
                beakVec = vec.normalized;
                flip = 1f;
            }
            else if (self.player.bodyMode == Player.BodyModeIndex.CorridorClimb)
            {
                beakVec = headForwardVec;
                beakOpen = 0f;
            }
            beakVec = Vector2.ClampMagnitude(beakVec * flip * 20f + lookPosition * 2f, 20f);
            // Beak opening 8 gives about 22.9 degrees, split as ±beakAngle between upper and lower
            // halves.
            var beakAngle = Mathf.Rad2Deg * beakOpen / 20f;
            // Vertices are given in world coordinates, so placing each mesh at -camPos brings them
            // to screen space. Vertex 0 is the back point, vertices 1 and 2 span the face, and
            // vertex 3 is the tip; the upper and lower tips rotate in opposite directions by
            // beakAngle.
            beak.SetPosition(-camPos);
            beak.MoveVertice(0, headPosition + headForwardVec * 6f);
            beak.MoveVertice(1, headPosition - headFacingVec * 4f);
            beak.MoveVertice(2, headPosition + headFacingVec * 4f);
            beak.MoveVertice(3, headPosition + RWCustom.Custom.RotateAroundOrigo(beakVec, -beakAngle * flip));
            beakBottom.SetPosition(-camPos);
            beakBottom.MoveVertice(0, headPosition - headForwardVec * 6f);
            beakBottom.MoveVertice(1, headPosition - headFacingVec * 4f);
            beakBottom.MoveVertice(2, headPosition + headFacingVec * 4f);
            beakBottom.MoveVertice(3, headPosition + RWCustom.Custom.RotateAroundOrigo(beakVec, beakAngle * flip));
        }
    }

    /// <summary>
    /// Appends sprites after the game's own: 30 feathers, then six eye circles, then two beak
    /// meshes. Only the first sprite of each group is tagged, so the others are reached by offset,
    /// and the other hooks rely on this order. The sprites are then placed through AddToContainer
    /// with no container.
    /// </summary>
    void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        orig(self, sLeaser, rCam);
        if (_featheredData.TryGetValue(self, out var birdData))
        {
            var num = sLeaser.sprites.Length;
            // The 8 extra slots are the six eye circles plus the two beak meshes.
            Array.Resize(ref sLeaser.sprites, num + 8 + _feathers);
            for (var i = 0; i < _feathers; i++)
            {
                sLeaser.sprites[num++] = new FSprite("KrakenTusk0")
                {
                    data = i == 0 ? _firstFeather : null,
                    anchorX = 0.5f,
                    anchorY = 0f
                };
            }
            for (var i = 0; i < 6; i++)
            {
                sLeaser.sprites[num++] = new FSprite("Circle20", true)
                {
                    data = i == 0 ? _firstEye : null
                };
            }
            // The two triangles share the edge from vertex 0 to the tip, forming a kite with
            // vertices 1 and 2.
            var triangles = new[] { new TriangleMesh.Triangle(0, 3, 1), new TriangleMesh.Triangle(0, 3, 2) };
            sLeaser.sprites[num++] = new TriangleMesh("Futile_White", triangles, false, false)
            {
                data = _firstBeak
            };
            sLeaser.sprites[num++] = new TriangleMesh("Futile_White", triangles, false, false);
            self.AddToContainer(sLeaser, rCam, null);
        }
    }

    /// <summary>
    /// Scans the sprites and compares data by reference, returning the first match or -1.
    /// ApplyPalette and DrawSprites use the result as an index directly, so they should only reach
    /// this for graphics that passed the feathered table check.
    /// </summary>
    private static int FindSprite(RoomCamera.SpriteLeaser sLeaser, object key)
    {
        for (var i = 0; i < sLeaser.sprites.Length; i++)
        {
            if (sLeaser.sprites[i].data == key)
            {
                return i;
            }
        }
        return -1;
    }
}
