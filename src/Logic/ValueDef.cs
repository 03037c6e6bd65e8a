/*
 * Evaluates setting-based values: a ValueDef pairs an id and a Unit with a formula over
 * ValueInputs. Before each evaluation, ValueInputs.Reset binds a setting source and a
 * ValueContext; the formula then pulls settings through S or Effective and factors through F.
 * Every read leaves a trace: S flags Missing when a setting is absent, Read lists ids when a list
 * is attached, and Kinds gathers the modifier kinds used.
 */
using System;
using System.Collections.Generic;

namespace DemigodPanel.Logic
{
    public struct ValueContext
    {
        public double Level;
        public double Unarmed;
        public bool Infused;
        public ModFactors Mods;

        public ValueContext(double level, double unarmed = 0, bool infused = false)
        {
            Level = level;
            Unarmed = unarmed;
            Infused = infused;
            Mods = default(ModFactors);
        }

        /// <summary>
        /// Mods is copied explicitly, because the constructor sets it to default.
        /// </summary>
        public ValueContext AtLevel(double level)
        {
            return new ValueContext(level, Unarmed, Infused) { Mods = Mods };
        }
    }

    public sealed class ValueInputs
    {
        private ISettingSource _source;

        public ValueContext Context;
        public bool Missing;
        public List<string> Read;
        public ModKind Kinds;

        public double L { get { return Context.Level; } }
        public double U { get { return Context.Unarmed; } }
        public bool Infused { get { return Context.Infused; } }

        /// <summary>
        /// Clears per-evaluation state but keeps the Read list itself; a null Read turns id
        /// tracking off.
        /// </summary>
        public void Reset(ISettingSource source, ValueContext context)
        {
            _source = source;
            Context = context;
            Missing = false;
            Kinds = ModKind.None;
            if (Read != null)
            {
                Read.Clear();
            }
        }

        public double F(ModKind kind)
        {
            Kinds |= kind;
            return Context.Mods.Of(kind);
        }

        /// <summary>
        /// Reads through S, so tracking and Missing still apply, then applies the kinds
        /// ModifierTable lists for the id; an id with none is returned as read.
        /// </summary>
        internal double Effective(string id)
        {
            double raw = S(id);
            ModKind kinds = ModifierTable.Of(id);
            if (kinds == ModKind.None)
            {
                return raw;
            }
            Kinds |= kinds;
            return Context.Mods.Apply(kinds, raw);
        }

        public double S(string id)
        {
            if (Read != null)
            {
                Read.Add(id);
            }
            double value;
            if (_source != null && _source.TryGet(id, out value))
            {
                return value;
            }
            // An absent setting reads as 0 and marks the whole evaluation incomplete until the
            // next Reset.
            Missing = true;
            return 0.0;
        }
    }

    public sealed class ValueDef
    {
        public readonly string Id;
        public readonly Unit Unit;
        public readonly Func<ValueInputs, double> Formula;
        public readonly string Source;

        public ValueDef(string id, Unit unit, Func<ValueInputs, double> formula, string source)
        {
            Id = id;
            Unit = unit;
            Formula = formula;
            Source = source;
        }
    }
}
