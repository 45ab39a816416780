/*
 * Hands out distinct display colours from one or more independent palettes, each a copy of the
 * same 18 default colours in the same order. A colour is free while it holds no locks. GetColor
 * takes the first free colour, or, when a time is given, a colour already linked to a nearby time,
 * and records a lock carrying an optional owner, group and time. ReleaseColor removes locks by
 * owner, by group, by colour or all at once, which frees colours again. When a palette has no free
 * colour, callers receive a random colour that is not recorded in any palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Common.ElvaNia.Module.ViewModels.Common {
    public class ColorPool {
        /// <summary>
        /// Seed list that is never modified here. Each palette gets its own ColorData wrappers, so
        /// locks never leak between palettes.
        /// </summary>
        private static readonly List<Color> m_defaultColors = new(18)
                                                              {
                                                                  // I need 18 items here
                                                                  Color.FromRgb(64, 32, 192),
                                                                  Color.FromRgb(64, 128, 0),
                                                                  Color.FromRgb(164, 0, 255),
                                                                  Color.FromRgb(0, 192, 64),
                                                                  Color.FromRgb(0, 128, 255),
                                                                  Color.FromRgb(64, 128, 96),
                                                                  Color.FromRgb(128, 0, 128),
                                                                  Color.FromRgb(0, 255, 0),
                                                                  Color.FromRgb(0, 0, 255),
                                                                  Color.FromRgb(222, 222, 0),
                                                                  Color.FromRgb(0, 222, 222),
                                                                  Color.FromRgb(222, 0, 222),
                                                                  Color.FromRgb(64, 64, 128),
                                                                  Color.FromRgb(32, 196, 16),
                                                                  Color.FromRgb(128, 0, 64),
                                                                  Color.FromRgb(0, 64, 128),
                                                                  Color.FromRgb(0, 128, 64),
                                                                  Color.FromRgb(64, 0, 128),
                                                                  // not more than 18 colors.
                                                              };

        /// <summary>
        /// One list per palette index; all lock state lives in the ColorData entries.
        /// </summary>
        private readonly List<ColorData>[] m_colors;

        public ColorPool(int number = 1) {
            // A count of zero is treated as one palette, and negative counts throw.
            if (number == 0) number = 1;
            if (number < 1) throw new ArgumentException();

            m_colors = new List<ColorData>[number];
            for (var i = 0; i < m_colors.Length; i++) PopulateColors(i);
        }

        private void PopulateColors(int index) {
            m_colors[index] = new List<ColorData>();
            m_colors[index] = new List<ColorData>(m_defaultColors.Count);
            foreach (var color in m_defaultColors) m_colors[index].Add(new ColorData(color));
        }

        public void Reset() {
            for (var i = 0; i < m_colors.Length; i++) Reset(i);
        }

        public void Reset(int index) {
            foreach (var colorData in m_colors[index]) colorData.Clear();
        }

        /// <summary>
        /// Returns null when the colour is not part of the palette.
        /// </summary>
        private ColorData GetData(int index, Color color) => m_colors[index].FirstOrDefault(c => c.Color == color);

        private ColorData FindFree(int index) => m_colors[index].FirstOrDefault(c => c.IsFree);

        /// <summary>
        /// Matches the first colour that has any lock whose time lies strictly within 3 seconds of
        /// the requested time, in either direction. A lock linked at T makes a request at T+2 s
        /// reuse its colour, while a request at T+3 s does not.
        /// </summary>
        private Color? FindLink(int index, DateTime time) =>
            m_colors[index].FirstOrDefault(c => c.Locks?.Any(l => l.Link != null && Math.Abs(l.Link.Value.Subtract(time).TotalSeconds) < 3) == true)?.Color;

        public Color GetColor(int index, DateTime? time, object owner = default, object group = null) {
            // An out-of-range index falls back to palette 0 instead of throwing.
            if (index < 0 || index >= m_colors.Length || m_colors[index] == null) index = 0;

            Color color;
            ColorData data;

            if (time.HasValue) {
                var timeColor = FindLink(index, time.Value);
                if (timeColor.HasValue) {
                    color = timeColor.Value;
                    // The linked colour is reused even though it is already locked and simply
                    // gains another lock, so items requested at nearly the same time share one
                    // colour.
                    AddColor(index, color, time, owner, group);
                } else {
                    data = FindFree(index);
                    if (data != null) {
                        color = data.Color;
                        AddColor(index, color, time, owner, group);
                    } else {
                        // The palette is exhausted, and the random colour returned here gets no
                        // lock and is not added to the palette.
                        return GetRandomColor();
                    }
                }
            } else {
                data = FindFree(index);
                if (data != null) {
                    color = data.Color;
                    AddColor(index, color, null, owner, group);
                } else {
                    return GetRandomColor();
                }
            }

            return color;
        }

        public Color GetColor(DateTime? time, object owner = default, object group = null) => GetColor(0, time, owner, group);

        public Color GetColor(int index, object owner = default, object group = null) => GetColor(index, null, owner, group);

        /// <summary>
        /// Reports the colour that GetColor without a time would pick next, without locking it.
        /// When nothing is free it returns a fresh random colour, which a following GetColor call
        /// will not reproduce.
        /// </summary>
        public Color PeekColor(int index = 0) => FindFree(index)?.Color ?? GetRandomColor();

        public Color LockColor(int index, Color color, object owner = default, object group = null) {
            if (index < 0 || index >= m_colors.Length) index = 0;
            // Only colours that belong to the palette can be locked; any other colour is returned
            // unchanged without a lock.
            if (m_colors[index].Any(c => c.Color == color)) AddColor(index, color, null, owner, group);
            return color;
        }

        public Color LockColor(Color color, object owner = default, object group = null) => LockColor(0, color, owner, group);

        /// <summary>
        /// One claim on a colour; the colour stays taken until every one of its claims has been
        /// removed.
        /// </summary>
        private class ColorLock {
            public object Owner;
            public object Group;
            public DateTime? Link;
        }

        private class ColorData {
            public readonly Color Color;
            public List<ColorLock> Locks;

            public ColorData(Color color) { Color = color; }
            /// <summary>
            /// A colour whose lock list is empty or was never created counts as free.
            /// </summary>
            public bool IsFree => Locks == null || !Locks.Any();

            public void Clear() { Locks?.Clear(); }

            public override string ToString() => $"{Color}: {Locks?.Count ?? 0}";
        }

        private void AddColor(int index, Color color, DateTime? time, object owner, object group) {
            var data = GetData(index, color);

            if (data == null) m_colors[index].Add(data = new ColorData(color));

            (data.Locks ??= new List<ColorLock>()).Add(new ColorLock {
                Link = time,
                Owner = owner,
                Group = group
            });
        }

        /// <summary>
        /// Drops every lock on the colour, whatever its owner or group.
        /// </summary>
        private void TryRemoveColor(int index, Color color) {
            var data = GetData(index, color);
            data?.Clear();
        }

        /// <summary>
        /// Only one criterion applies, in the priority order owner, group, colour, and with all
        /// three null the whole palette is reset. For example, passing both an owner and a colour
        /// removes that owner's locks on every colour and ignores the colour argument. Owner and
        /// group are matched by reference equality.
        /// </summary>
        public void ReleaseColor(int index, Color? color, object owner = default, object group = null) {
            // Release colors by owner
            if (owner != null) {
                foreach (var colorData in m_colors[index]) colorData.Locks?.RemoveAll(c => c.Owner == owner);
            } else if (group != null) {
                foreach (var colorData in m_colors[index]) colorData.Locks?.RemoveAll(c => c.Group == group);
            }
            // Release color 
            else if (color != null) TryRemoveColor(index, color.Value);
            // Release all colors
            else Reset(index);
        }

        public void ReleaseColor(Color color, object owner = default, object group = null) => ReleaseColor(0, color, owner, group);

        public void ReleaseColor(int index, object owner, object group = null) => ReleaseColor(index, null, owner, group);

        public void ReleaseColor(object owner, object group = null) => ReleaseColor(0, null, owner, group);

        /// <summary>
        /// Each channel is drawn from 32 to 239, because Random.Next excludes its upper bound.
        /// </summary>
        private Color GetRandomColor() {
            var random = new Random();
            return Color.FromRgb((byte)random.Next(32, 240), (byte)random.Next(32, 240), (byte)random.Next(32, 240));
        }
    }
}
