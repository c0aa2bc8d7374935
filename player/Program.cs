// The host's part of the engine stand-in: loads the Title scene, runs frames and takes typed
// commands (run, tap, type, key, show, quit) from standard input or from a file given as argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The command loop's entry point: commands come from the file named by the first argument, or from
/// standard input when there is none.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		var player = new Player(Console.Out);
		// GAME_START_SCENE picks the first scene; when it is unset, "Title" is loaded.
		player.Start(Environment.GetEnvironmentVariable("GAME_START_SCENE") ?? "Title");
		string line;
		while ((line = input.ReadLine()) != null) {
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without any echo, so a command
			// file can carry notes.
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			// Each command is echoed before it runs, so every result line in the output follows
			// the command that produced it.
			Console.WriteLine("> " + line);
			if (!player.Execute(line))
				break;
			// Checked after each command because a handler run by a tap can ask to quit while
			// Execute still returns true.
			if (EngineHost.QuitRequested) {
				Console.WriteLine("application quit");
				break;
			}
		}
		// The exit code is 0 however the loop ends.
		return 0;
	}
}

public class Player
{
	private readonly TextWriter output;

	public Player(TextWriter output)
	{
		this.output = output;
	}

	public void Start(string scene)
	{
		EngineHost.LoadScene(scene);
		EngineHost.Step();
		output.WriteLine("loaded scene " + scene);
	}

	// Runs one command line; returns false on quit.
	public bool Execute(string line)
	{
		// Splits into at most two pieces, the command word and everything after it: "tap A/B X.Y
		// 3" gives "tap" and "A/B X.Y 3".
		string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string rest = words.Length > 1 ? words[1].Trim() : "";
		try {
			switch (words[0]) {
			case "run":
				// Parsed with the invariant culture, so "run 1.5" means one and a half seconds in
				// any locale; a bad number becomes an error line.
				float seconds = float.Parse(rest, CultureInfo.InvariantCulture);
				EngineHost.Run(seconds);
				output.WriteLine(string.Format(CultureInfo.InvariantCulture, "ran {0}s, time {1:0.00}", seconds, Time.time));
				break;
			case "tap":
				Tap(rest);
				break;
			case "type":
				TypeText(rest);
				break;
			case "key":
				if (rest != "escape")
					throw new ArgumentException("unknown key " + rest);
				EngineHost.PressKey(KeyCode.Escape);
				EngineHost.Step();
				output.WriteLine("pressed escape");
				break;
			case "show":
				Show(rest);
				break;
			case "quit":
				return false;
			default:
				output.WriteLine("unknown command " + words[0]);
				break;
			}
		}
		catch (Exception e) {
			// Handlers called through reflection have their exceptions wrapped, so the inner
			// exception is reported to show the handler's own error.
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			// Errors are only printed; Execute still returns true, so the loop goes on to the next
			// command.
			output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
		}
		return true;
	}

	// tap PATH Component.Method [ARG]: what a button does.
	private void Tap(string rest)
	{
		string arg = null;
		string[] parts = rest.Split(' ');
		// The method word is the last word that has a dot and no slash, so path words may contain
		// spaces. For "Popup/OK Button PopupX.Clicked_OK 3", the path is "Popup/OK Button", the
		// target is PopupX.Clicked_OK and the argument is "3".
		int methodPart = Array.FindLastIndex(parts, p => p.Contains('.') && !p.Contains('/'));
		if (methodPart < 1)
			throw new ArgumentException("usage: tap PATH Component.Method [ARG]");
		string path = string.Join(" ", parts.Take(methodPart));
		string target = parts[methodPart];
		if (methodPart + 1 < parts.Length)
			arg = string.Join(" ", parts.Skip(methodPart + 1));
		GameObject go = FindPath(path);
		if (go == null)
			throw new ArgumentException("no object " + path);
		string componentName = target.Substring(0, target.LastIndexOf('.'));
		string methodName = target.Substring(target.LastIndexOf('.') + 1);
		// The handler's component sits on the tapped button or on one of its parents (a popup's root).
		Component component = null;
		// Walks from the tapped object up to its root and stops at the first object with a
		// component whose short type name matches.
		for (Transform t = go.transform; component == null && t != null; t = t.parent)
			component = t.gameObject.GetComponents<Component>().FirstOrDefault(c => c != null && c.GetType().Name == componentName);
		if (component == null)
			throw new ArgumentException("no " + componentName + " on " + path);
		// A method fits if its parameter count is at most one, when an argument is given, plus its
		// optional parameters; among fitting methods, the one with the fewest parameters wins.
		MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(m => m.Name == methodName && m.GetParameters().Length <= (arg == null ? 0 : 1) + m.GetParameters().Count(p => p.IsOptional))
			.OrderBy(m => m.GetParameters().Length)
			.FirstOrDefault();
		if (method == null)
			throw new ArgumentException("no method " + methodName + " on " + componentName);
		// Only the first parameter gets the converted argument; every other parameter takes its
		// declared default.
		object[] values = method.GetParameters().Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType) : p.DefaultValue).ToArray();
		UIButton button = go.GetComponents<Component>().OfType<UIButton>().FirstOrDefault();
		// UIButton.current is set for the call so that handlers reading it, such as the Challenge
		// scene's slot buttons, see the tapped button; it is cleared once the call returns.
		UIButton.current = button;
		if (button != null)
			NGUIClickListener.prevClick(button);
		EngineHost.Invoke(() => method.Invoke(method.IsStatic ? null : component, values));
		if (button != null)
			NGUIClickListener.afterClick(button);
		UIButton.current = null;
		EngineHost.Step();
		output.WriteLine("tapped " + path + " " + target);
	}

	private static object Convert(string text, Type type)
	{
		if (type == typeof(string))
			return text;
		if (type.IsEnum)
			return Enum.Parse(type, text);
		if (type == typeof(GameObject))
			return FindPath(text);
		// Any other parameter type goes through ChangeType with the invariant culture; a
		// GameObject argument is looked up by path and can come back null.
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	private void TypeText(string rest)
	{
		// The first word is the path and the rest, spaces included, is the text; with no space the
		// field is set to an empty string.
		int split = rest.IndexOf(' ');
		string path = split < 0 ? rest : rest.Substring(0, split);
		string text = split < 0 ? "" : rest.Substring(split + 1);
		GameObject go = FindPath(path);
		UIInput field = go != null ? go.GetComponents<Component>().OfType<UIInput>().FirstOrDefault() : null;
		if (field == null)
			throw new ArgumentException("no UIInput on " + path);
		EngineHost.Invoke(() => field.value = text);
		EngineHost.Step();
		output.WriteLine("typed into " + path);
	}

	// Finds an object by its path from a root without creating anything.
	public static GameObject FindPath(string path)
	{
		string[] names = path.Split('/');
		Transform current = null;
		// Among roots with a matching name, an active one wins; otherwise the last match is kept.
		foreach (GameObject root in EngineHost.RootObjects()) {
			if (root != null && root.name == names[0]) {
				current = root.transform;
				if (root.activeInHierarchy)
					break;
			}
		}
		for (int i = 1; current != null && i < names.Length; i++) {
			Transform next = null;
			foreach (Transform child in current) {
				// The first matching child is kept unless a later one is active while the kept one
				// is not.
				if (child.name == names[i] && (next == null || (!next.gameObject.activeInHierarchy && child.gameObject.activeInHierarchy)))
					next = child;
			}
			current = next;
		}
		return current != null ? current.gameObject : null;
	}

	private void Show(string path)
	{
		var text = new StringBuilder();
		// With no path, every active root is shown.
		if (path.Length > 0) {
			GameObject go = FindPath(path);
			if (go == null)
				throw new ArgumentException("no object " + path);
			Describe(go.transform, 0, text);
		}
		else {
			foreach (GameObject root in EngineHost.RootObjects())
				if (root != null && root.activeInHierarchy)
					Describe(root.transform, 0, text);
		}
		output.Write(text.ToString());
	}

	private static void Describe(Transform t, int depth, StringBuilder text)
	{
		// An inactive object is skipped together with its whole subtree.
		if (!t.gameObject.activeInHierarchy)
			return;
		text.Append(new string(' ', depth * 2)).Append(t.name);
		foreach (Component c in t.gameObject.GetComponents<Component>()) {
			if (c is UILabel label && !string.IsNullOrEmpty(label.text))
				text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
			else if (c is UISprite sprite && !string.IsNullOrEmpty(sprite.spriteName))
				text.Append(" [").Append(sprite.spriteName).Append(']');
			else if (c is UIButton)
				text.Append(" (button)");
			else if (c is UIInput field)
				text.Append(" <input \"").Append(field.value).Append("\">");
			else if (c is UIProgressBar bar)
				text.Append(string.Format(CultureInfo.InvariantCulture, " <bar {0:0.00}>", bar.value));
		}
		text.AppendLine();
		foreach (Transform child in t)
			Describe(child, depth + 1, text);
	}
}
