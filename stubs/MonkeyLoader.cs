// Stands in for MonkeyLoader and MonkeyLoader.GamePacks.Resonite, the mod loader that hosts this mod: config keys,
// feature patches, the logger and the loading of a monkey, with only the members that the mod and its start call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MonkeyLoader.Configuration;
using MonkeyLoader.Logging;
using MonkeyLoader.Patching;

namespace MonkeyLoader.Configuration
{
    /// <summary>
    ///     A section of a mod's config; its keys are its public fields.
    /// </summary>
    public abstract class ConfigSection
    {
        public abstract string Description { get; }

        public abstract Version Version { get; }

        public abstract string Id { get; }

        public IEnumerable<IDefiningConfigKey> Keys =>
            GetType().GetFields().Select(field => field.GetValue(this)).OfType<IDefiningConfigKey>();
    }

    public interface IDefiningConfigKey
    {
        string Id { get; }

        /// <summary>
        ///     Converts the value to the key's type and sets it, as a config file's value is loaded.
        /// </summary>
        void SetValue(object value);
    }

    public sealed class DefiningConfigKey<T> : IDefiningConfigKey
    {
        private readonly Predicate<T?>? _valueValidator;
        private T _value;

        public DefiningConfigKey(
            string id,
            string? description = null,
            Func<T>? computeDefault = null,
            bool internalAccessOnly = false,
            Predicate<T?>? valueValidator = null)
        {
            Id = id;
            _value = computeDefault is null ? default! : computeDefault();
            _valueValidator = valueValidator;
        }

        public string Id { get; }

        public T GetValue() => _value;

        /// <summary>
        ///     Sets the value; throws <see cref="ArgumentException"/> when the validator refuses it.
        /// </summary>
        public void SetValue(T value)
        {
            if (_valueValidator is not null && !_valueValidator(value))
            {
                throw new ArgumentException($"{value} is not a valid value for {Id}.", nameof(value));
            }

            _value = value;
        }

        void IDefiningConfigKey.SetValue(object value) =>
            SetValue((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
    }
}

namespace MonkeyLoader.Logging
{
    public sealed class Logger
    {
        /// <summary>
        ///     Every message logged so far.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public void Info(Func<object> messageProducer)
        {
            string message = $"[INFO] {messageProducer()}";
            Messages.Add(message);
            Console.WriteLine(message);
        }
    }
}

namespace MonkeyLoader.Patching
{
    public enum PatchCompatibility
    {
        ExclusiveMajor
    }

    public interface IFeaturePatch
    {
    }

    /// <summary>
    ///     Says that a monkey patches the game feature <typeparamref name="TFeature"/>.
    /// </summary>
    public sealed class FeaturePatch<TFeature> : IFeaturePatch
    {
        private readonly PatchCompatibility _compatibility;

        public FeaturePatch(PatchCompatibility compatibility) => _compatibility = compatibility;

        public override string ToString() => $"{typeof(TFeature).Name} ({_compatibility})";
    }
}

namespace MonkeyLoader.Resonite.Features.FrooxEngine
{
    /// <summary>
    ///     The game feature of FrooxEngine's core engine.
    /// </summary>
    public sealed class CoreEngine
    {
    }
}

namespace MonkeyLoader.Resonite
{
    public abstract class ResoniteMonkey
    {
        public abstract ConfigSection Config { get; }

        public abstract Logger Log { get; }

        protected abstract IEnumerable<IFeaturePatch> GetFeaturePatches();

        /// <summary>
        ///     Does what MonkeyLoader does with the monkey in a mod: creates it, loads its config section and, once the
        ///     engine is ready, applies the Harmony patches of the category named after the monkey's type.
        /// </summary>
        public static ResoniteMonkey Load(Assembly mod)
        {
            Type type = mod.GetTypes().Single(type => !type.IsAbstract && type.IsSubclassOf(typeof(ResoniteMonkey)));
            ResoniteMonkey monkey = (ResoniteMonkey)Activator.CreateInstance(type, nonPublic: true)!;
            new Harmony(type.FullName).PatchCategory(mod, type.Name);
            monkey.Log.Info(() => $"Loaded {type.Name}, patching {string.Join(", ", monkey.GetFeaturePatches())}");
            return monkey;
        }
    }

    public abstract class ConfiguredResoniteMonkey<TMonkey, TConfigSection> : ResoniteMonkey
        where TConfigSection : ConfigSection, new()
    {
        protected ConfiguredResoniteMonkey() => ConfigSection = new TConfigSection();

        public static TConfigSection ConfigSection { get; private set; } = null!;

        public static Logger Logger { get; } = new Logger();

        public override ConfigSection Config => ConfigSection;

        public override Logger Log => Logger;
    }
}
