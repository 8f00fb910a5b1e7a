/*
 * Runs an ordered smoke test of SimpleJSON and of a license server through LicenseClient, printing
 * PASS or FAIL for each step and a final count. The server steps share token and authToken through
 * closure captures, so they must run in the written order: /trial/new sets token, /authorize sets
 * authToken, and /validate and /release reuse both. A failed step does not stop later ones; they
 * run with whatever values the captured variables still hold.
 */
using System;

public class Program {
    private static void Main() {
        var tester = new Tester();

        var client = new LicenseClient("http://localhost:8080/api/v1");
        var email = "johndoe@example.com";
        var token = "";
        var authToken = "";

        tester.Test("json serialize", () => {
            var request = new SimpleJSON.JSONObject();
            request.Add("value", new SimpleJSON.JSONString("12345"));
            // Expects compact output, with no spaces around the colon or braces.
            if (request.ToString() != "{\"value\":\"12345\"}") {
                throw new Exception($"invalid value: {request.ToString()}");
            }
        });

        tester.Test("json deserialize", () => {
            var request = SimpleJSON.JSON.Parse("{\"value\":\"12345\"}");
            var response = request["value"];
            if (response != "12345") {
                throw new Exception($"invalid value: {response}");
            }
        });

        tester.Test("/health", () => {
            client.HealthCheck();
        });

        tester.Test("/trial/new", () => {
            token = client.NewTrial(email);
            if (string.IsNullOrEmpty(token)) {
                throw new Exception($"invalid token: {token}");
            }
        });

        tester.Test("/authorize", () => {
            // The 64 random bytes become an 88-character key that /validate and /release must send
            // again.
            authToken = LicenseClient.GenerateBase64String(64);
            client.Authorize(email, token, authToken);
        });

        tester.Test("/validate", () => {
            var validation = client.Validate(email, token, authToken);
            // A freshly issued trial is expected to report the config value TRIAL.
            if (validation.Config != "TRIAL") {
                throw new Exception($"invalid config: {validation.Config}");
            }
        });

        tester.Test("/release", () => {
            client.Release(email, token, authToken);
        });

        tester.Report();
    }

    private class Tester {
        public delegate void DoDelegate();

        private int Total { get; set; }
        private int Passed { get; set; }

        public Tester() {
            Total = 0;
            Passed = 0;
        }

        /// <summary>
        /// Catches every exception, so a failing step is still counted in Total and the run
        /// continues; Passed rises only when doTest returns normally.
        /// </summary>
        public void Test(string name, DoDelegate doTest) {
            Total++;
            try {
                doTest();
                Console.WriteLine($"PASS {name}");
                Passed++;
            } catch (Exception ex) {
                Console.WriteLine($"FAIL {name}: {ex.Message}");
            }
        }

        public void Report() {
            Console.WriteLine($"REPORT total={Total}, passed={Passed}");
        }
    }
}
