/*
 * Keeps the disposables that subclasses register, disposes them in reverse order of registration,
 * then forgets them so the handler can be reused.
 */
using System;
using System.Collections;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class DisposableHandler : IDisposable {
    private readonly ArrayList myDisposables = new ArrayList();

    protected void RegisterDisposable(object o) {
      IDisposable disposable = o as IDisposable;
      if (disposable != null) myDisposables.Add(disposable);
    }

    public virtual void Dispose() {
      // Iterates a reversed copy and leaves the stored list untouched during disposal; registered
      // objects that are not IDisposable were never added.
      ArrayList copy = new ArrayList(myDisposables);
      copy.Reverse();
      foreach (IDisposable disposable in copy) disposable.Dispose();
      myDisposables.Clear();
    }
  }
}
