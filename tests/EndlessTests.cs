using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class EndlessTests
{
	readonly ITestOutputHelper _out;
	public EndlessTests(ITestOutputHelper output) { _out = output; }

	static GameHarness ReturningPlayer()
	{
		string folder = Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "playerprefs.txt"), "TUTORIAL_COMPLETED\ti\t1\n");
		var game = new GameHarness(folder);
		game.Wait(2f);
		return game;
	}

	[Fact]
	public void Explore()
	{
		using (GameHarness game = ReturningPlayer())
		{
			Player p = GameManager.Instance.player;
			_out.WriteLine($"before: dist={p.Distance} ");
			game.Click("EndlessButton");
			for (int i = 0; i < 200 && game.ScreenName != "HUDScreen"; i++) { game.Wait(0.1f); if (i % 10 == 0) _out.WriteLine($"t={Time.time:F1} {game.ScreenName} dist={p.Distance:F0} sess={p.SessionDistance:F0} pos={p.transform.position}"); }
			EndlessManager.Instance.sigRacerOvertaken += v => _out.WriteLine("OVERTAKEN " + v.UID);
			System.Collections.Generic.HashSet<VehicleProxy> hooked = new System.Collections.Generic.HashSet<VehicleProxy>();
			AlertManager score = UnityEngine.Object.FindObjectsOfType<AlertManager>().First(a => a.name == "ScoreAlerts");
			for (int i = 0; i < 8; i++)
			{
				for (int f = 0; f < 15; f++)
				{
					game.Frames(1);
					foreach (VehicleProxy v in UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Where(x => x.proxyName == "EndlessRacer" && x.isActiveAndEnabled))
					{
						if (hooked.Add(v)) { v.sigOnDespawned += x => _out.WriteLine($"DESPAWN {x.UID} at {x.Distance:F0} player {p.Distance:F0} mode {x.Mode} " + Environment.StackTrace.Split('\n').Skip(2).Take(4).Aggregate("", (a, b) => a + b.Trim() + " / ")); }
					}
				}
				_out.WriteLine($"t={Time.time:F1} {game.ScreenName} lives={p.lives} dist={p.Distance:F0} sess={p.SessionDistance:F0} v={p.GetComponent<Rigidbody>().velocity.magnitude:F0} hp={p.GetComponent<VehicleDamage>().Health:F0} alerts={score.ActiveAlertCount} "
					+ string.Join(",", UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Where(x => x.proxyName != "Player" && x.isActiveAndEnabled).Select(x => x.proxyName[0] + "@" + x.Distance.ToString("F0") + ":" + x.Mode + ":" + x.Lane)));
				_out.WriteLine("  " + string.Join(" | ", game.Labels().Where(l => !l.Key.Contains("HUDScreen")).Select(l => l.Key + ": " + l.Value)));
			}
			Action dump = () => { _out.WriteLine($"t={Time.time:F1} ts={Time.timeScale} {game.ScreenName} lives={p.lives} dist={p.Distance:F0} hp={p.GetComponent<VehicleDamage>().Health:F0} session={GameManager.Instance.Session} [" + string.Join(", ", game.ButtonNames()) + "]"); _out.WriteLine("  " + string.Join(" | ", game.Labels().Select(l => l.Key + ": " + l.Value))); };
			p.GetComponent<VehicleDamage>().TakeDamage(1000f);
			game.Wait(1f); dump();
			game.Wait(2.5f); dump();
			game.Click("WatchAdButton"); dump();
			game.Wait(0.5f); dump();
			game.Wait(2f); dump();
			p.GetComponent<VehicleDamage>().TakeDamage(1000f);
			game.Wait(3.5f); dump();
			game.Wait(1f); dump();
			_out.WriteLine(string.Join(", ", Track.Instance.SectionInstances.Select(s => Track.Instance.GetStartDistanceForSection(s).ToString("F0"))));
		}
	}
}
