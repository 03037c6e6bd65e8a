using System;
using System.Collections.Generic;
using System.Text;

namespace DemigodPanel.Logic;

public struct Placeholder
{
    // The raw placeholder id, markup trimmed. A leading '@' marks it as a token
    // rather than a value.
    public string Id;

    // Formatted with its unit.
    public string Text;

    public double Value;
    public Unit Unit;

    // True when the value scales with the character's level.
    public bool Scales;

    // Which kinds of boost shape the value, and which mods are doing the shaping.
    public ModKind Kinds;
    public Boost Boosts;

    public bool IsTag => Id != null && Id.Length > 0 && Id[0] == '@';
}

public static class CardTemplate
{
    /// <summary>
    /// ThreadStatic buffers are reused across calls on the same thread, so Render cannot be
    /// re-entered from inside a markup callback.
    /// </summary>
    [ThreadStatic] private static StringBuilder _sb;
    [ThreadStatic] private static StringBuilder _line;
    [ThreadStatic] private static List<Placeholder> _pending;
    private static StringBuilder Sb => _sb ?? (_sb = new StringBuilder(2048));
    private static StringBuilder Line => _line ?? (_line = new StringBuilder(256));

    // Replaces {id} / {id|unit} with the formatted value. If an id cannot be resolved the
    // whole line is dropped, text around it included. {?id} keeps its line only when the
    // value is non-zero and {!id} only when it is zero; a condition that cannot be
    // evaluated drops the line either way.
    public static string Render(
        string template, ISettingSource source, ValueContext context,
        Func<Placeholder, string> markup, List<Placeholder> found = null)
    {
        if (string.IsNullOrEmpty(template)) return string.Empty;
        Sb.Clear();
        var start = 0;
        // Uses <= so a trailing newline still yields a final empty line. A kept empty line adds no
        // separator while Sb is still empty.
        while (start <= template.Length)
        {
            var end = template.IndexOf('\n', start);
            if (end < 0) end = template.Length;

            if (RenderLine(template, start, end, source, context, markup, found))
            {
                // Separators go only between kept lines, so dropped lines leave no blank gap.
                if (Sb.Length > 0) Sb.Append('\n');
                Sb.Append(Line);
            }

            start = end + 1;
        }
        return Sb.ToString();
    }

    private static bool RenderLine(
        string t, int start, int end, ISettingSource source, ValueContext context,
        Func<Placeholder, string> markup, List<Placeholder> found)
    {
        // Resolve the whole line before committing any of it, so a line whose first token
        // resolved but whose second does not is dropped rather than printed half filled.
        var pending = _pending ?? (_pending = new List<Placeholder>());
        pending.Clear();
        for (var i = start; i < end; i++)
        {
            if (t[i] != '{') continue;

            var close = t.IndexOf('}', i + 1);
            // An unclosed brace, or one closed on a later line, ends the scan; the second pass
            // then copies the rest of the line as text.
            if (close < 0 || close > end) break;

            var body = t.Substring(i + 1, close - i - 1);

            if (body.Length > 1 && (body[0] == '?' || body[0] == '!'))
            {
                // {?id} keeps the line when the value is non-zero, {!id} when it is zero.
                var test = body.Substring(1).Trim();
                // On success the condition adds nothing to pending, which keeps pending in step
                // with the emitted placeholders.
                if (Values.TryEvaluate(test, source, context, out var tv) && (tv != 0) == (body[0] == '?')) { i = close; continue; }
                return false;
            }

            if (!Resolve(body, source, context, out var p)) return false;
            pending.Add(p);

            i = close;
        }

        Line.Clear();
        var next = 0;
        for (var i = start; i < end; i++)
        {
            if (t[i] != '{') { Line.Append(t[i]); continue; }

            var close = t.IndexOf('}', i + 1);
            if (close < 0 || close > end) { Line.Append(t[i]); continue; }

            // Condition markers emit nothing.
            var block = close > i + 2 && (t[i + 1] == '?' || t[i + 1] == '!');
            i = close;
            if (block) continue;

            // Every non-condition placeholder here was resolved and added in the first pass, in
            // the same order.
            var p = pending[next++];
            found?.Add(p);
            Line.Append(markup != null ? markup(p) : p.Text);
        }
        return true;
    }

    // Resolves one placeholder body; condition markers are handled by the caller.
    public static bool Resolve(string body, ISettingSource source, ValueContext context, out Placeholder p)
    {
        p = default;
        var bar = body.IndexOf('|');
        var id = (bar < 0 ? body : body.Substring(0, bar)).Trim();
        p.Id = id;
        // Tags skip evaluation and carry only their id; markup decides how to draw them.
        if (p.IsTag) return true;

        var unitName = bar < 0 ? null : body.Substring(bar + 1).Trim();
        Unit? unit = unitName != null ? NumberFormat.ParseUnit(unitName) : null;

        // {=3} is a constant, for prose that needs a count ND does not expose as a
        // setting.
        if (id.Length > 1 && id[0] == '=')
        {
            // Parsed in the invariant culture, so "{=1.5}" reads the same in every locale.
            if (!double.TryParse(id.Substring(1), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var literal)) return false;
            p.Value = literal;
            p.Unit = unit.GetValueOrDefault();
            p.Text = NumberFormat.Format(literal, p.Unit);
            return true;
        }

        // Kind is the set of boosts that shaped the value; it selects which mods are credited.
        if (!Values.TryEvaluate(id, source, context, out var value, out var kind)) return false;

        p.Kinds = kind;
        p.Boosts = context.Mods.SourcesOf(kind);

        // 'speed' shows the figure as a bonus.
        if (unitName == "speed") unit = Unit.PlusPercent;

        // 'less' states a reduction: an id at 25% leaves 75% still to pay.
        if (unitName == "less")
        {
            // Example: an id at 25 with "less" shows 75%; with "more" an id at 125 shows +25%.
            value = 100 - value;
            unit = Unit.Percent;
        }
        else if (unitName == "more")
        {
            value -= 100;
            unit = Unit.PlusPercent;
        }

        p.Value = value;
        // An explicit unit wins; otherwise the id's own definition names it.
        p.Unit = unit ?? (Values.TryGet(id, out var f) ? f.Unit : Unit.Number);
        p.Text = NumberFormat.Format(value, p.Unit);
        // Scaling is evaluated apart from the value, so constants and tags never get the scaling
        // flag.
        p.Scales = Values.Scales(id, source, context);
        return true;
    }

    // The ids a template substitutes, in order of appearance.
    public static IEnumerable<string> Ids(string template)
    {
        if (template == null) yield break;
        for (var i = template.IndexOf('{'); i >= 0;)
        {
            var close = template.IndexOf('}', i + 1);
            if (close < 0) yield break;

            var body = template.Substring(i + 1, close - i - 1);
            var bar = body.IndexOf('|');
            var id = (bar < 0 ? body : body.Substring(0, bar)).Trim();
            // Condition markers give their bare id with no trim after the marker, so "{? x}" gives
            // " x" here.
            yield return id.Length > 1 && (id[0] == '?' || id[0] == '!') ? id.Substring(1) : id;

            // Searching from i + 1 also reaches a '{' inside the current body, so nested braces
            // yield extra ids.
            i = template.IndexOf('{', i + 1);
        }
    }

    public struct DetailText
    {
        public string Now;
        public string Next;
        public string AtMax;
        public string Capped;

        // Optional last line, appended as given.
        public string Boosted;
    }

    // A breakdown of one value: now, at the next level, at level 100, and the cap
    // holding it back.
    public static string Detail(
        string id, Unit unit, ISettingSource source, ValueContext context,
        DetailText text, int capLevel = 0, string trophy = null)
    {
        var sb = new StringBuilder(160);
        // Levels are floored, so 41.7 shows as 41 and the next row evaluates at 42.
        var level = (int)Math.Floor(context.Level);
        // An id that cannot be evaluated gives an empty breakdown rather than a partial one.
        if (!Values.TryEvaluate(id, source, context, out var now)) return string.Empty;

        sb.Append(string.Format(text.Now, NumberFormat.Format(now, unit), level));

        if (level < XpMath.MaxLevel && Values.TryEvaluate(id, source, context.AtLevel(level + 1), out var next))
            sb.Append('\n').Append(string.Format(text.Next, NumberFormat.Format(next, unit)));

        // The value at level 100, unless the next level already is 100.
        if (level + 1 < XpMath.MaxLevel && Values.TryEvaluate(id, source, context.AtLevel(100), out var top))
            sb.Append('\n').Append(string.Format(text.AtMax, NumberFormat.Format(top, unit)));

        // The capped row shows only at or above the cap, below 100, and when a trophy name is
        // given.
        if (capLevel > 0 && level >= capLevel && level < XpMath.MaxLevel && !string.IsNullOrEmpty(trophy))
            sb.Append('\n').Append(string.Format(text.Capped, capLevel, trophy));

        if (!string.IsNullOrEmpty(text.Boosted))
            sb.Append('\n').Append(text.Boosted);

        return sb.ToString();
    }
}
