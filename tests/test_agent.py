import os, pathlib, pty, signal, subprocess, sys, time
import xml.etree.ElementTree as ET

ROOT = pathlib.Path(__file__).resolve().parent.parent
FILES = {"a.txt": b"ISA*00*claim\r\nSE*2\n", "b.dat": os.urandom(3000)}


def run(tmp_path, password="YOUR_PASSWORD", portal=True, abort=False):
    """Runs the agent in tmp_path, in a terminal for Ctrl+C, against the portal stand-in."""
    server = portal and subprocess.Popen([sys.executable, ROOT / "stubs/portal.py", "0", "Received", "YOUR_USERNAME",
                                          password], cwd=tmp_path, stdout=subprocess.PIPE)
    port = server and server.stdout.readline().split()[-1].decode() or "1"  # nothing listens on port 1
    (tmp_path / "StartupScript.txt").write_text((ROOT / "StartupScript.txt").read_text().replace("8080", port))
    (tmp_path / "Upload").mkdir()
    for name, data in FILES.items():
        (tmp_path / "Upload" / name).write_bytes(data)
    _, tty = pty.openpty()
    proc = subprocess.Popen(["mono", ROOT / "bin/ObleVex.exe"], cwd=tmp_path, stdin=tty, stdout=tty,
                            stderr=tty, env=dict(os.environ, HOME=str(tmp_path), TERM="xterm"))
    log = tmp_path / "WebEcsActivity.log"
    if abort:
        while not (log.exists() and "Logging in" in log.read_text()) and proc.poll() is None:
            time.sleep(0.1)
        proc.send_signal(signal.SIGINT)
    assert proc.wait(120) == 0
    server and server.kill()
    steps = "\n".join(step.text for step in ET.parse(tmp_path / "WebEcsCapture.xml").getroot())
    assert steps.endswith("ObleVex Web ECS Finished")
    return log.read_text(), steps


def assert_files_stay(folder):
    assert sorted(os.listdir(folder / "Upload")) == sorted(FILES)
    assert not (folder / "Received").exists()


def test_upload_run(tmp_path):
    steps = run(tmp_path)[1]
    assert {name: (tmp_path / "Received" / name).read_bytes() for name in FILES} == FILES
    assert os.listdir(tmp_path / "Upload") == []
    assert "Login was successful" in steps
    assert steps.count("was successfully uploaded") == steps.count("Closing popup") == 2
    assert "PopupMgr" in (tmp_path / ".mono/registry/CurrentUser/software/microsoft/internet explorer"
                          "/new windows/values.xml").read_text()


def test_wrong_password(tmp_path):
    assert "Login failed" in run(tmp_path, password="OTHER")[0]
    assert_files_stay(tmp_path)


def test_portal_down(tmp_path):
    assert "was not retrieved" in run(tmp_path, portal=False)[0]
    assert_files_stay(tmp_path)


def test_ctrl_c_aborts(tmp_path):
    log, steps = run(tmp_path, abort=True)
    assert "User aborted" in log and "User aborted" in steps
    assert_files_stay(tmp_path)
