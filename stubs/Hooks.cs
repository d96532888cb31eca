// Stand-in for MonoMod's generated On.* hooks, written from how src/ adds them: each event holds
// hook_X(orig_X orig, self, args), and the stand-in's method X runs them around its own body.
using System;
using UnityEngine;

namespace On
{
    internal static class Hooks
    {
        /// <summary>The body wrapped by each added hook in turn, so the last one added runs outermost.</summary>
        public static T Chain<T>(T body, Delegate hooks, Func<Delegate, T, T> wrap)
        {
            foreach (var hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                body = wrap(hook, body);
            }
            return body;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit;

        internal static void CallOnModsInit(global::RainWorld self, orig_OnModsInit body)
            => Hooks.Chain(body, OnModsInit, (h, orig) => s => ((hook_OnModsInit)h)(orig, s))(self);
    }

    public static class Player
    {
        public delegate void orig_BiteEdibleObject(global::Player self, bool eu);
        public delegate void hook_BiteEdibleObject(orig_BiteEdibleObject orig, global::Player self, bool eu);
        public static event hook_BiteEdibleObject BiteEdibleObject;

        internal static void CallBiteEdibleObject(global::Player self, bool eu, orig_BiteEdibleObject body)
            => Hooks.Chain(body, BiteEdibleObject, (h, orig) => (s, e) => ((hook_BiteEdibleObject)h)(orig, s, e))(self, eu);
    }

    public static class PlayerGraphics
    {
        public delegate void orig_ctor(global::PlayerGraphics self, PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, PhysicalObject ow);
        public static event hook_ctor ctor;

        internal static void Callctor(global::PlayerGraphics self, PhysicalObject ow, orig_ctor body)
            => Hooks.Chain(body, ctor, (h, orig) => (s, o) => ((hook_ctor)h)(orig, s, o))(self, ow);

        public delegate void orig_Reset(global::PlayerGraphics self);
        public delegate void hook_Reset(orig_Reset orig, global::PlayerGraphics self);
        public static event hook_Reset Reset;

        internal static void CallReset(global::PlayerGraphics self, orig_Reset body)
            => Hooks.Chain(body, Reset, (h, orig) => s => ((hook_Reset)h)(orig, s))(self);

        public delegate void orig_Update(global::PlayerGraphics self);
        public delegate void hook_Update(orig_Update orig, global::PlayerGraphics self);
        public static event hook_Update Update;

        internal static void CallUpdate(global::PlayerGraphics self, orig_Update body)
            => Hooks.Chain(body, Update, (h, orig) => s => ((hook_Update)h)(orig, s))(self);

        public delegate void orig_InitiateSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites;

        internal static void CallInitiateSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, orig_InitiateSprites body)
            => Hooks.Chain(body, InitiateSprites, (h, orig) => (s, l, c) => ((hook_InitiateSprites)h)(orig, s, l, c))(self, sLeaser, rCam);

        public delegate void orig_AddToContainer(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public static event hook_AddToContainer AddToContainer;

        internal static void CallAddToContainer(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner, orig_AddToContainer body)
            => Hooks.Chain(body, AddToContainer, (h, orig) => (s, l, c, n) => ((hook_AddToContainer)h)(orig, s, l, c, n))(self, sLeaser, rCam, newContatiner);

        public delegate void orig_ApplyPalette(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public delegate void hook_ApplyPalette(orig_ApplyPalette orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public static event hook_ApplyPalette ApplyPalette;

        internal static void CallApplyPalette(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette, orig_ApplyPalette body)
            => Hooks.Chain(body, ApplyPalette, (h, orig) => (s, l, c, p) => ((hook_ApplyPalette)h)(orig, s, l, c, p))(self, sLeaser, rCam, palette);

        public delegate void orig_DrawSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public static event hook_DrawSprites DrawSprites;

        internal static void CallDrawSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos, orig_DrawSprites body)
            => Hooks.Chain(body, DrawSprites, (h, orig) => (s, l, c, t, p) => ((hook_DrawSprites)h)(orig, s, l, c, t, p))(self, sLeaser, rCam, timeStacker, camPos);
    }
}
