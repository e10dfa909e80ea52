/*
 * Turns a control's Click events into an observable. Each subscription adds its own handler, and
 * unsubscribing removes that handler.
 */
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Binding {
  public static class DFBind {
    /// <summary>The control's Click events.</summary>
    public static IObservable<dfMouseEventArgs> clicksObservable(dfControl control) =>
      new Observable<dfMouseEventArgs>(obs => {
        MouseEventHandler handler = (c, e) => obs(e);
        control.Click += handler;
        return new Subscription(() => control.Click -= handler);
      });
  }
}
