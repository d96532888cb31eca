// Stand-in for the game's Remix options UI, written from how src/ calls it: an options object binds
// its settings and fills its tabs with items; nothing is drawn, saved or loaded.
using System.Collections.Generic;
using UnityEngine;

namespace Menu.Remix.MixedUI
{
    public class OptionInterface
    {
        public readonly ConfigHolder config = new();
        public OpTab[] Tabs;

        /// <summary>Called by the options menu when it opens this mod's options.</summary>
        public virtual void Initialize()
        {
        }
    }

    public class ConfigHolder
    {
        public Configurable<T> Bind<T>(string key, T defaultValue) => new(key, defaultValue);
    }

    public class Configurable<T>
    {
        public readonly string key;
        public T Value;

        public Configurable(string key, T value)
        {
            this.key = key;
            Value = value;
        }
    }

    public class UIelement
    {
    }

    public class OpTab
    {
        public readonly List<UIelement> items = new();

        public OpTab(OptionInterface owner)
        {
        }

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public class OpLabel : UIelement
    {
        public readonly string text;

        public OpLabel(Vector2 pos, Vector2 size, string text) => this.text = text;
    }

    public class OpCheckBox : UIelement
    {
        public readonly Configurable<bool> cfgEntry;

        public OpCheckBox(Configurable<bool> config, Vector2 pos) => cfgEntry = config;
    }
}
