/*
 * Small Unity helpers: copy a colour with another alpha, replace chosen vector axes, and set a
 * transform's position or scale through those axes.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class Exts {
    public static Color withAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);

    /// <summary>Only the given axes change.</summary>
    public static Vector3 with3(
      this Vector3 v, Option<float> x, Option<float> y = default(Option<float>), Option<float> z = default(Option<float>)
    ) => new Vector3(x.getOrElse(v.x), y.getOrElse(v.y), z.getOrElse(v.z));

    /// <summary>
    /// Works on the world position, while setScale works on localScale. Example:
    /// setPosition(F.some(2f)) moves only x to 2.
    /// </summary>
    public static void setPosition(
      this Transform t, Option<float> x, Option<float> y = default(Option<float>), Option<float> z = default(Option<float>)
    ) => t.position = t.position.with3(x, y, z);

    public static void setScale(
      this Transform t, Option<float> x, Option<float> y = default(Option<float>), Option<float> z = default(Option<float>)
    ) => t.localScale = t.localScale.with3(x, y, z);

    public static B mapVal<A, B>(this A a, Fn<A, B> f) => f(a);
  }
}
