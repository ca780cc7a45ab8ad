// Stand-in for the scene exporter the older app calls (a socket.io queue, localhost:3000 in its code): export
// requests wait in a queue, one is processed at a time with its progress sent as it goes, and the finished file
// is downloaded over HTTP (GET /glb-exporter/download for GLB, /glb-exporter/download-fbx for FBX; the last
// finished file of that format). The file is made from the project it was sent: each closed zone a flat mesh of
// its outline (Bezier edges sampled), each product a 1 m marker box named by its product code at its position and
// turn. Usage: node server.js [port] (default 3000, or EXPORTER_PORT); EXPORTER_STEP_MS sets each step's time.
'use strict';
const http = require('http');
const { Server } = require('socket.io');
const { Document, NodeIO } = require('@gltf-transform/core');

const port = Number(process.argv[2] || process.env.EXPORTER_PORT || 3000);
const stepMs = Number(process.env.EXPORTER_STEP_MS || 150);
const steps = [['parse', 10, 'Reading project'], ['zones', 40, 'Building zones'], ['models', 70, 'Placing products'], ['write', 90, 'Writing file']];
const finished = {};
const queue = [];
let busy = null;

const server = http.createServer((req, res) => {
  const format = { '/glb-exporter/download': 'glb', '/glb-exporter/download-fbx': 'fbx' }[req.url.split('?')[0]];
  const file = req.method === 'GET' && format && finished[format];
  if (!file) {
    res.writeHead(404, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify({ message: format ? `No finished ${format.toUpperCase()} export` : 'Not found' }));
    return;
  }
  res.writeHead(200, {
    'Content-Type': format === 'glb' ? 'model/gltf-binary' : 'application/octet-stream',
    'Content-Disposition': `attachment; filename="${file.name}"`, 'Content-Length': file.data.length,
  });
  res.end(Buffer.from(file.data));
});
const io = new Server(server);

// Position 1 is the request being processed (or next); total counts it too.
const line = () => (busy ? [busy] : []).concat(queue);
function status(job) {
  const all = line(), position = all.indexOf(job) + 1;
  return { position, total: all.length, estimatedWaitTime: Math.ceil((position - 1) * steps.length * stepMs / 1000) };
}
const jobOf = (socket) => line().find((j) => j.socket === socket);
const tellPositions = () => queue.forEach((j) => j.socket.emit('queuePosition', status(j)));

io.on('connection', (socket) => {
  socket.on('exportRequest', (text) => {
    if (jobOf(socket)) return socket.emit('alreadyInQueue', status(jobOf(socket)));
    let request;
    try {
      request = typeof text === 'string' ? JSON.parse(text) : text;
      if (!request || !request.project) throw new Error('the request has no project');
    } catch (e) {
      return socket.emit('exportError', { message: 'Bad export request: ' + e.message });
    }
    const job = { socket, request };
    queue.push(job);
    socket.emit('requestQueued', status(job));
    tellPositions();
    pump();
  });
  socket.on('getQueueStatus', () => {
    const job = jobOf(socket);
    socket.emit('queuePosition', job ? status(job) : { position: 0, total: line().length, estimatedWaitTime: 0 });
  });
  socket.on('dequeueRequest', () => {
    leave(socket);
    socket.emit('requestDequeued', {});
  });
  socket.on('disconnect', () => leave(socket));
});

function leave(socket) {
  const i = queue.findIndex((j) => j.socket === socket);
  if (i >= 0) {
    queue.splice(i, 1);
    tellPositions();
  }
}

const wait = (ms) => new Promise((resolve) => setTimeout(resolve, ms));

async function pump() {
  if (busy || queue.length === 0) return;
  busy = queue.shift();
  const { socket, request } = busy;
  const format = String(request.formatType || '.glb').toLowerCase().replace('.', '');
  try {
    if (format !== 'glb' && format !== 'fbx') throw new Error(`format "${request.formatType}" is not GLB or FBX`);
    socket.emit('processingStarted', { format });
    for (const [step, progress, message] of steps) {
      await wait(stepMs);
      socket.emit('exportProgress', { progress, message, step });
    }
    const parts = sceneParts(request.project, request.loadZones !== false, request.loadModels !== false);
    const data = format === 'glb' ? await writeGlb(parts) : Buffer.from(writeFbx(parts));
    const name = `${(request.project.projectName || 'scene').replace(/[^\w.-]+/g, '_')}.${format}`;
    finished[format] = { name, data };
    socket.emit('processingComplete', { format, fileName: name, fileSize: data.length, zones: parts.filter((p) => p.kind === 'zone').length, models: parts.filter((p) => p.kind === 'model').length });
  } catch (e) {
    socket.emit('processingError', { message: e.message });
  }
  busy = null;
  tellPositions();
  pump();
}

// ---- the scene: zones and products as named meshes with a position and a turn about the vertical ----

const v3 = (p) => [Number(p && p.x) || 0, Number(p && p.y) || 0, Number(p && p.z) || 0];
const add = (a, b) => [a[0] + b[0], a[1] + b[1], a[2] + b[2]];
function rotate(q, v) {
  const { x, y, z, w } = (q && q.value) || q || {};
  if (![x, y, z, w].every(Number.isFinite)) return v;
  const tx = 2 * (y * v[2] - z * v[1]), ty = 2 * (z * v[0] - x * v[2]), tz = 2 * (x * v[1] - y * v[0]);
  return [v[0] + w * tx + y * tz - z * ty, v[1] + w * ty + z * tx - x * tz, v[2] + w * tz + x * ty - y * tx];
}

// A zone's outline: its knots joined by cubic Bezier edges (tangents in each knot's frame), sampled.
function outline(knots) {
  const points = [];
  for (let i = 0; i < knots.length; i++) {
    const a = knots[i], b = knots[(i + 1) % knots.length];
    const p0 = v3(a.Position), p3 = v3(b.Position);
    const p1 = add(p0, rotate(a.Rotation, v3(a.TangentOut))), p2 = add(p3, rotate(b.Rotation, v3(b.TangentIn)));
    const curved = [p1, p2].some((p, k) => Math.hypot(...p.map((c, j) => c - [p0, p3][k][j])) > 1e-4);
    const n = curved ? 8 : 1;
    for (let s = 0; s < n; s++) {
      const t = s / n, u = 1 - t;
      points.push([0, 1, 2].map((j) => u * u * u * p0[j] + 3 * u * u * t * p1[j] + 3 * u * t * t * p2[j] + t * t * t * p3[j]));
    }
  }
  return points;
}

// Ear clipping on the XZ plane; the triangles face up.
function triangulate(points) {
  const area = points.reduce((s, p, i) => { const q = points[(i + 1) % points.length]; return s + p[0] * q[2] - q[0] * p[2]; }, 0);
  const idx = points.map((_, i) => i);
  if (area > 0) idx.reverse();
  const cross = (a, b, c) => (b[0] - a[0]) * (c[2] - a[2]) - (b[2] - a[2]) * (c[0] - a[0]);
  const tris = [];
  let guard = idx.length * idx.length;
  while (idx.length > 3 && guard-- > 0) {
    for (let i = 0; i < idx.length; i++) {
      const [ia, ib, ic] = [idx[(i + idx.length - 1) % idx.length], idx[i], idx[(i + 1) % idx.length]];
      const [a, b, c] = [points[ia], points[ib], points[ic]];
      if (cross(a, b, c) >= 0) continue;
      const inside = idx.some((j) => j !== ia && j !== ib && j !== ic
        && cross(a, b, points[j]) < 0 && cross(b, c, points[j]) < 0 && cross(c, a, points[j]) < 0);
      if (inside) continue;
      tris.push(ia, ib, ic);
      idx.splice(i, 1);
      break;
    }
  }
  if (idx.length === 3) tris.push(idx[0], idx[1], idx[2]);
  return tris;
}

const box = (() => {
  const positions = [], indices = [];
  for (const [axis, sign] of [[0, 1], [0, -1], [1, 1], [1, -1], [2, 1], [2, -1]]) {
    const [u, v] = [0, 1, 2].filter((a) => a !== axis), base = positions.length / 3;
    for (const [du, dv] of [[-1, -1], [1, -1], [1, 1], [-1, 1]]) {
      const p = [0, 0, 0];
      p[axis] = 0.5 * sign; p[u] = 0.5 * du; p[v] = 0.5 * dv;
      p[1] += 0.5;
      positions.push(...p);
    }
    indices.push(...(sign > 0 === (axis !== 1) ? [0, 1, 2, 0, 2, 3] : [0, 2, 1, 0, 3, 2]).map((k) => base + k));
  }
  return { positions, indices };
})();

function sceneParts(project, loadZones, loadModels) {
  const parts = [];
  if (loadZones) {
    for (const zone of project.savedAreas || []) {
      const knots = zone.BezierKnotsList || [];
      if (!zone.isZoneClosed || knots.length < 3) continue;
      const points = outline(knots);
      parts.push({
        kind: 'zone', name: zone.zoneName || 'Zone', translation: v3(zone.zonePosition), turn: 0, terrain: zone.terrainType || 0,
        positions: points.flat(), indices: triangulate(points),
      });
    }
  }
  if (loadModels) {
    for (const model of project.models || []) {
      parts.push({ kind: 'model', name: model.name, translation: v3(model.position), turn: Number(model.rotationY) || 0, ...box });
    }
  }
  return parts;
}

const colours = [[0.35, 0.6, 0.25], [0.75, 0.55, 0.3], [0.2, 0.45, 0.75], [0.6, 0.6, 0.6], [0.8, 0.3, 0.3], [0.5, 0.35, 0.2]];

async function writeGlb(parts) {
  const doc = new Document();
  const buffer = doc.createBuffer();
  const scene = doc.createScene('Scene');
  const boxMaterial = doc.createMaterial('Product').setBaseColorFactor([0.9, 0.45, 0.1, 1]);
  for (const part of parts) {
    const positions = doc.createAccessor().setType('VEC3').setBuffer(buffer).setArray(new Float32Array(part.positions));
    const indices = doc.createAccessor().setType('SCALAR').setBuffer(buffer).setArray(new Uint32Array(part.indices));
    const material = part.kind === 'zone'
      ? doc.createMaterial(`Ground ${part.terrain}`).setBaseColorFactor([...colours[part.terrain % colours.length], 1])
      : boxMaterial;
    const mesh = doc.createMesh(part.name).addPrimitive(doc.createPrimitive().setAttribute('POSITION', positions).setIndices(indices).setMaterial(material));
    const half = part.turn * Math.PI / 360;
    scene.addChild(doc.createNode(part.name).setMesh(mesh).setTranslation(part.translation)
      .setRotation([0, Math.sin(half), 0, Math.cos(half)]).setExtras({ kind: part.kind }));
  }
  return new NodeIO().writeBinary(doc);
}

// FBX 7.4 in its ASCII form: one Geometry and one Model per part, metres (UnitScaleFactor 100), Y up.
function writeFbx(parts) {
  const out = ['; FBX 7.4.0 project file', 'FBXHeaderExtension:  {', '\tFBXHeaderVersion: 1003', '\tFBXVersion: 7400', '\tCreator: "stand-in exporter"', '}',
    'GlobalSettings:  {', '\tVersion: 1000', '\tProperties70:  {', '\t\tP: "UpAxis", "int", "Integer", "",1', '\t\tP: "UpAxisSign", "int", "Integer", "",1',
    '\t\tP: "FrontAxis", "int", "Integer", "",2', '\t\tP: "FrontAxisSign", "int", "Integer", "",1', '\t\tP: "CoordAxis", "int", "Integer", "",0',
    '\t\tP: "CoordAxisSign", "int", "Integer", "",1', '\t\tP: "UnitScaleFactor", "double", "Number", "",100', '\t}', '}', 'Objects:  {'];
  const links = [];
  parts.forEach((part, i) => {
    const geometry = 1000 + 2 * i, model = geometry + 1;
    const polygons = [];
    for (let t = 0; t < part.indices.length; t += 3) polygons.push(part.indices[t], part.indices[t + 1], -part.indices[t + 2] - 1);
    out.push(`\tGeometry: ${geometry}, "Geometry::${part.name}", "Mesh" {`,
      `\t\tVertices: *${part.positions.length} {`, `\t\t\ta: ${part.positions.map((n) => +n.toFixed(5)).join(',')}`, '\t\t}',
      `\t\tPolygonVertexIndex: *${polygons.length} {`, `\t\t\ta: ${polygons.join(',')}`, '\t\t}', '\t\tGeometryVersion: 124', '\t}',
      `\tModel: ${model}, "Model::${part.name}", "Mesh" {`, '\t\tVersion: 232', '\t\tProperties70:  {',
      `\t\t\tP: "Lcl Translation", "Lcl Translation", "", "A",${part.translation.join(',')}`,
      `\t\t\tP: "Lcl Rotation", "Lcl Rotation", "", "A",0,${part.turn},0`, '\t\t}', '\t}');
    links.push(`\tC: "OO",${geometry},${model}`, `\tC: "OO",${model},0`);
  });
  out.push('}', 'Connections:  {', ...links, '}', '');
  return out.join('\n');
}

server.listen(port, '127.0.0.1', () => console.log(`exporter listening on ${server.address().port}`));
