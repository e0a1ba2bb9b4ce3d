// Stand-in of the Obronix Creative Studio production engine for this machine: it answers the
// window's one-JSON-line-per-request protocol on stdin/stdout, it keeps state in files under
// OBRONIX_STUDIO_DATA_DIR, renders a short test clip with ffmpeg, and reaches no outside service
// (OpenAI, ElevenLabs, Pixabay, YouTube are not rebuilt).
// Run: node engine.mjs --desktop   (node built-ins only; diagnostics go to stderr)
import fs from 'node:fs';
import path from 'node:path';
import readline from 'node:readline';
import crypto from 'node:crypto';
import { spawn } from 'node:child_process';

const DATA = process.env.OBRONIX_STUDIO_DATA_DIR || process.cwd();
const STATE_FILE = path.join(DATA, 'engine-state.json');
const ENV_FILE = path.join(DATA, '.env');
const CLIENT_FILE = path.join(DATA, 'youtube-client.json');
const CLIP_SECONDS = 2;

class Fail extends Error {
  constructor(code, message) { super(message); this.code = code; }
}

const readJson = (file, fallback) => { try { return JSON.parse(fs.readFileSync(file, 'utf8')); } catch { return fallback; } };

function writeAtomic(file, text) {
  const temp = `${file}.${process.pid}.tmp`;
  fs.writeFileSync(temp, text);
  fs.renameSync(temp, file);
}

const state = {
  topics: [], videos: [], videoStyle: '', seq: 0, previous: '',
  youtube: { connected: false, token: '', channel: '' },
  ...readJson(STATE_FILE, {}),
};
const save = () => writeAtomic(STATE_FILE, JSON.stringify(state, null, 2));

// Runtime only (a restart starts idle): the current or last job, .env read time, API check.
let run = null;
let status = 'Hazır.';
let envReadAt = '';
let apiStatus = null;
let child = null;
let closing = false;

const pad = (n) => String(n).padStart(2, '0');
const today = () => { const d = new Date(); return `${d.getFullYear()}-${pad(d.getMonth() + 1)}-${pad(d.getDate())}`; };
const seconds = (from, to = Date.now()) => Math.max(0, Math.round((to - from) / 1000));
const videoDir = (id) => path.join(DATA, 'data', id);
const findRow = (id) => state.videos.find((row) => row.id === id);

// ---- .env ----
function envLines() {
  try { return fs.readFileSync(ENV_FILE, 'utf8').replace(/^\uFEFF/, '').split(/\r?\n/); } catch { return []; }
}

function readEnv() {
  const env = {};
  for (const line of envLines()) {
    const m = line.match(/^\s*([A-Za-z_][A-Za-z0-9_]*)\s*=(.*)$/);
    if (m && !(m[1] in env)) env[m[1]] = m[2].trim().replace(/^(['"])(.*)\1$/, '$2');
  }
  return env;
}

function saveEnvKey(key, value) {
  const isKey = (line) => new RegExp(`^\\s*${key}\\s*=`).test(line);
  const lines = envLines();
  while (lines.length && lines[lines.length - 1].trim() === '') lines.pop();
  const at = lines.findIndex(isKey);
  const kept = lines.filter((line) => !isKey(line));
  if (value) kept.splice(at < 0 ? kept.length : at, 0, `${key}=${value}`);
  writeAtomic(ENV_FILE, kept.length ? kept.join('\n') + '\n' : '');
}

function checkApis() {
  const env = readEnv();
  const one = (key) => (env[key] ? 'Tamam. Anahtar kayıtlı.' : `Kapalı. ${key} yok.`);
  apiStatus = { openai: one('OPENAI_API_KEY'), elevenlabs: one('ELEVENLABS_API_KEY'), pixabay: one('PIXABAY_API_KEY') };
}

// ---- state view ----
function progressView() {
  if (!run) return { stage: 'Hazır', current: '', percent: 0, total: '0', ready: 0, failed: 0, flow: '', waitSeconds: '' };
  const done = run.ready + run.failed;
  const percent = run.active ? Math.floor((done / run.ids.length) * 100) : 100;
  return {
    stage: run.active ? 'Video oluşturuluyor' : 'Tamamlandı', current: run.active ? run.current : '',
    percent, total: String(run.ids.length), ready: run.ready, failed: run.failed, flow: run.flow, waitSeconds: '',
  };
}

function telemetryView() {
  if (!run) return { active: false, overall: 0, elapsed: 0, stageSeconds: 0, remaining: 0, waiting: false };
  const done = run.ready + run.failed;
  const elapsed = seconds(run.startedAt, run.endedAt || Date.now());
  const perVideo = done > 0 ? elapsed / done : CLIP_SECONDS + 3;
  return {
    active: run.active, overall: progressView().percent, elapsed,
    stageSeconds: run.active ? seconds(run.stageStartedAt) : 0,
    remaining: run.active ? Math.round(perVideo * (run.ids.length - done)) : 0, waiting: false,
  };
}

function youtubeOverview() {
  const yt = state.youtube;
  if (!yt.connected) return { state: 'disconnected' };
  const published = state.videos.filter((row) => row.onYouTube);
  const uploads = [...published].sort((a, b) => b.publishAt.localeCompare(a.publishAt)).slice(0, 10)
    .map((row) => ({ title: row.title, views: '0', publishedAt: row.publishAt, thumbnail: '' }));
  return { state: 'connected', name: yt.channel, subscribers: '0', videos: String(published.length), views: '0', trend: '', uploadsError: false, uploads };
}

function stateView() {
  const none = 'Kontrol edilmedi.';
  return {
    rows: state.videos, items: state.videos, topics: state.topics, keys: Object.keys(readEnv()), videoStyle: state.videoStyle,
    job: run && run.active ? run.name : '', active: Boolean(run && run.active), status,
    date: today(), previous: state.previous, note: '',
    envStatus: envReadAt ? `Okundu · ${envReadAt}` : 'Okunmadı',
    apiStatus: apiStatus || { openai: none, elevenlabs: none, pixabay: none },
    progress: progressView(), telemetry: telemetryView(),
    youtubeConfigured: fs.existsSync(CLIENT_FILE), connected: state.youtube.connected,
    channel: state.youtube.connected ? `Tamam. ${state.youtube.channel}` : '', youtubeOverview: youtubeOverview(),
  };
}

// ---- production ----
const ffmpegPath = () => process.env.FFMPEG || readEnv().FFMPEG || 'ffmpeg';

function render(id) {
  const dir = videoDir(id);
  fs.mkdirSync(dir, { recursive: true });
  const args = ['-nostdin', '-v', 'error', '-y',
    '-f', 'lavfi', '-i', `testsrc=size=1280x720:rate=25:duration=${CLIP_SECONDS}`,
    '-f', 'lavfi', '-i', `sine=frequency=440:duration=${CLIP_SECONDS}`,
    '-c:v', 'libx264', '-preset', 'ultrafast', '-pix_fmt', 'yuv420p', '-c:a', 'aac', '-shortest', 'short.part.mp4'];
  return new Promise((resolve) => {
    let errors = '';
    child = spawn(ffmpegPath(), args, { cwd: dir, stdio: ['ignore', 'ignore', 'pipe'], windowsHide: true });
    child.stderr.on('data', (chunk) => { errors += chunk; });
    child.on('error', (e) => { child = null; resolve(`ffmpeg başlatılamadı: ${e.message}`); });
    child.on('close', (code) => {
      child = null;
      if (code !== 0) return resolve(errors.trim().split('\n').pop() || `ffmpeg hata kodu: ${code}`);
      try { fs.renameSync(path.join(dir, 'short.part.mp4'), path.join(dir, 'short.mp4')); resolve(''); } catch (e) { resolve(e.message); }
    });
  });
}

async function work() {
  const verb = run.name === 'prepare' ? 'Yeniden oluşturuluyor' : 'Üretiliyor';
  for (const [i, id] of run.ids.entries()) {
    if (closing) return;
    const row = findRow(id);
    if (!row) continue;
    run.current = row.title;
    run.stageStartedAt = Date.now();
    status = `${verb} ${i + 1}/${run.ids.length} · ${row.title}`;
    const error = await render(id);
    if (closing) return;
    const again = findRow(id);
    if (!again) { fs.rmSync(videoDir(id), { recursive: true, force: true }); continue; }
    if (error) {
      again.error = error;
      run.failed++;
      console.error(`[engine] ${id}: ${error}`);
    } else {
      Object.assign(again, { duration: `0:${pad(CLIP_SECONDS)}`, revision: again.revision + 1, error: '' });
      run.ready++;
    }
    save();
  }
  Object.assign(run, { active: false, endedAt: Date.now(), current: '' });
  state.previous = today();
  save();
  status = `Üretim tamamlandı: ${run.ready} video hazır.` + (run.failed ? ` ${run.failed} video hata verdi.` : '');
}

function startJob(name, ids, flow) {
  run = { name, ids, flow, active: true, ready: 0, failed: 0, current: '', startedAt: Date.now(), stageStartedAt: Date.now(), endedAt: 0 };
  work().catch((e) => {
    console.error('[engine] job failed:', e);
    Object.assign(run, { active: false, endedAt: Date.now() });
    status = `Üretim durdu: ${e.message}`;
  });
  return { started: true, job: name, total: ids.length };
}

const ensureIdle = () => { if (run && run.active) throw new Fail(409, 'Bir üretim zaten sürüyor.'); };

function produce(name, topics, plan) {
  if (!state.topics.length) throw new Fail(400, 'Önce bir etiket ekle.');
  ensureIdle();
  const style = state.videoStyle.trim();
  const ids = topics.map((topic) => {
    const episode = state.videos.filter((row) => row.topic === topic).length + 1;
    const title = `${topic} · Bölüm ${episode}`;
    const id = `v${++state.seq}`;
    const words = topic.toLowerCase().split(/\s+/).filter((w) => w.length > 2);
    state.videos.push({
      id, number: state.seq, title, topic, duration: '', date: today(), revision: 0, photoCount: 0, productionPlan: plan,
      script: `${title}\n\nGiriş: ${topic} hakkında kısa ve merak uyandıran bir açılış.\nGelişme: ${topic} ile ilgili üç kısa bilgi.\nKapanış: İzleyiciyi bir sonraki bölüme davet et.` + (style ? `\n\nStil: ${style}` : ''),
      description: `${topic} üzerine kısa bir video (Bölüm ${episode}).` + (style ? ` ${style.slice(0, 200)}` : ''),
      tags: [...new Set([topic, ...words, 'shorts'])].slice(0, 8), sources: [], artwork: '', error: '', publishAt: '',
      width: 1280, height: 720, verified: false, onYouTube: false, youtubeId: '', url: '',
    });
    return id;
  });
  save();
  return startJob(name, ids, plan === 'All' ? 'Tüm etiketler' : `${plan} günlük plan`);
}

// ---- routes ----
function rowFor(data, missingCode = 404) {
  const row = findRow(String(data.id ?? ''));
  if (!row) throw new Fail(missingCode, 'Video bulunamadı.');
  return row;
}

function readyRow(data) {
  const row = rowFor(data);
  if (!row.duration) throw new Fail(409, 'Video henüz hazır değil.');
  return row;
}

const routes = {
  'api/state': () => stateView(),
  'api/env/read': () => { readEnv(); envReadAt = new Date().toISOString(); return stateView(); },
  'api/check': () => { checkApis(); return stateView(); },
  'api/env': (data) => {
    const key = String(data.key ?? '').trim();
    if (!/^[A-Za-z_][A-Za-z0-9_]*$/.test(key)) throw new Fail(400, 'Geçerli bir anahtar adı gir.');
    const value = String(data.value ?? '').replace(/[\r\n]/g, '');
    saveEnvKey(key, value);
    return { key, saved: value !== '' };
  },
  'api/import-youtube': (data) => {
    const client = data.installed || data.web || data;
    if (!client || typeof client !== 'object' || !client.client_id) throw new Fail(400, 'Geçerli bir Google OAuth istemci dosyası değil.');
    writeAtomic(CLIENT_FILE, JSON.stringify(data, null, 2));
    return { configured: true };
  },
  'api/connect': () => {
    const file = readJson(CLIENT_FILE, null);
    if (!file) throw new Fail(400, 'Önce Google OAuth istemci dosyasını seç.');
    const client = file.installed || file.web || file;
    state.youtube = { connected: true, token: crypto.randomUUID(), channel: client.project_id || 'Kanal' };
    save();
    return { url: `http://localhost:8765/oauth?client_id=${encodeURIComponent(client.client_id || '')}` };
  },
  'api/logout': () => { state.youtube = { connected: false, token: '', channel: '' }; save(); return { loggedOut: true }; },
  'api/media': () => ({ connected: state.youtube.connected, token: state.youtube.connected ? state.youtube.token : '', channel: state.youtube.channel }),
  'api/media/publish': (data, file) => {
    if (!state.youtube.connected) throw new Fail(401, 'YouTube bağlantısı yok.');
    const row = readyRow(data);
    if (file && fs.existsSync(file)) fs.copyFileSync(file, path.join(videoDir(row.id), 'thumbnail.png'));
    const youtubeId = crypto.randomBytes(9).toString('base64url').slice(0, 11);
    Object.assign(row, {
      onYouTube: true, youtubeId, url: `https://youtu.be/${youtubeId}`, publishAt: new Date().toISOString(),
      publishedText: String(data.text ?? ''), platform: String(data.platform || 'youtube'),
    });
    save();
    return { id: row.id, url: row.url, youtubeId };
  },
  generate: () => produce('generate', [...state.topics], 'All'),
  'api/campaign': (data) => {
    const days = Number(data.days);
    if (![1, 7, 30].includes(days)) throw new Fail(400, 'Plan 1, 7 veya 30 gün olmalı.');
    const wanted = Array.isArray(data.topics) ? data.topics.map(String) : [];
    for (const topic of wanted) if (!state.topics.includes(topic)) throw new Fail(404, `Etiket bulunamadı: ${topic}`);
    return produce('campaign', wanted.length ? wanted : [...state.topics], String(days));
  },
  'api/prepare': (data) => {
    ensureIdle();
    const rows = data.id ? [rowFor(data)] : state.videos.filter((row) => !row.duration);
    if (!rows.length) throw new Fail(400, 'Yeniden oluşturulacak video yok.');
    for (const row of rows) Object.assign(row, { duration: '', error: '' });
    save();
    return startJob('prepare', rows.map((row) => row.id), 'Yeniden oluşturma');
  },
  'api/delete': (data) => {
    const ids = Array.isArray(data.ids) ? data.ids.map(String) : [];
    if (!ids.length) throw new Fail(400, 'Silinecek video seçilmedi.');
    for (const id of ids) if (!findRow(id)) throw new Fail(404, `Video bulunamadı: ${id}`);
    state.videos = state.videos.filter((row) => !ids.includes(row.id));
    save();
    for (const id of ids) fs.rmSync(videoDir(id), { recursive: true, force: true });
    return { deleted: ids.length };
  },
  'api/topics/add': (data) => {
    const name = String(data.name ?? '').trim();
    if (!name) throw new Fail(400, 'Etiket boş olamaz.');
    if (name.length > 100) throw new Fail(400, 'Etiket en fazla 100 karakter olabilir.');
    const lower = name.toLocaleLowerCase('tr');
    if (state.topics.some((t) => t.toLocaleLowerCase('tr') === lower)) throw new Fail(409, 'Bu etiket zaten var.');
    state.topics.push(name);
    save();
    return { topics: state.topics };
  },
  'api/topics/remove': (data) => {
    const index = state.topics.indexOf(String(data.name ?? '').trim());
    if (index < 0) throw new Fail(404, 'Etiket bulunamadı.');
    state.topics.splice(index, 1);
    save();
    return { topics: state.topics };
  },
  videostyle: (data) => {
    const text = String(data.text ?? '');
    if (text.length > 1200) throw new Fail(400, 'Video stili en fazla 1200 karakter olabilir.');
    state.videoStyle = text;
    save();
    return { videoStyle: text };
  },
  'api/capcut': (data) => {
    const row = readyRow(data);
    const delivery = path.join(videoDir(row.id), 'capcut');
    fs.mkdirSync(delivery, { recursive: true });
    fs.copyFileSync(path.join(videoDir(row.id), 'short.mp4'), path.join(delivery, 'short.mp4'));
    fs.writeFileSync(path.join(delivery, 'script.txt'), row.script);
    return { message: 'CapCut dosyaları hazır.', delivery };
  },
};
routes['api/youtube/connect'] = routes['api/connect'];

// ---- stdin / stdout ----
const reply = (id, code, result) => process.stdout.write(JSON.stringify({ id, code, result }) + '\n');

function handle(line) {
  let req;
  try { req = JSON.parse(line); } catch { return reply(0, 400, { error: 'İstek JSON değil.' }); }
  if (!req || typeof req !== 'object') return reply(0, 400, { error: 'İstek JSON nesnesi değil.' });
  const hasId = req.id !== undefined && req.id !== null && req.id !== '';
  if (!hasId) return reply(0, 400, { error: 'İstek kimliği eksik.' });
  const [rawPath, query = ''] = String(req.path ?? '').split('?');
  const name = rawPath.replace(/^\/+/, '');
  const data = req.data && typeof req.data === 'object' ? { ...req.data } : {};
  for (const [key, value] of new URLSearchParams(query)) if (data[key] === undefined) data[key] = value;
  const route = routes[name];
  if (!route) return reply(req.id, 404, { error: `Bilinmeyen yol: ${rawPath}` });
  try {
    reply(req.id, 200, route(data, req.file || null));
  } catch (e) {
    if (!(e instanceof Fail)) console.error(`[engine] ${name}:`, e);
    reply(req.id, e instanceof Fail ? e.code : 500, { error: e.message });
  }
}

const input = readline.createInterface({ input: process.stdin, crlfDelay: Infinity });
input.on('line', (line) => { if (line.trim()) handle(line); });
input.on('close', () => {
  closing = true;
  const exit = () => process.stdout.write('', () => process.exit(0));
  if (child) { child.once('close', exit); child.kill(); } else exit();
});
console.error(`[engine] started, data folder: ${DATA}`);
