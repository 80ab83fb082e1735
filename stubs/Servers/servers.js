// Stand-ins for the web hosts the game calls, bound to 127.0.0.1 (see README "Servers"):
// - files: the events and cross-promo hosts, serving <folder>/<Host header>/<path> (serve-static);
// - DynamoDB: handed on to dynalite, with the tables named by --table created at start, and with
//   --table-key KEY any other table a request names created on first use, KEY its string hash key;
// - the IAP flag server: IAPHelper's protocol, a DES/ECB/PKCS7 body with a "cmd" header.
// Prints "NAME http://127.0.0.1:PORT" for each server (port 0 picks a free one), then "ready".
'use strict'
const http = require('http'), path = require('path'), crypto = require('crypto')
const { parseArgs } = require('util')
const serveStatic = require('serve-static'), dynalite = require('dynalite')

const { values: opt } = parseArgs({ options: {
  files: { type: 'string', default: '.' },
  'files-port': { type: 'string', default: '8001' },
  'ddb-port': { type: 'string', default: '8002' },
  table: { type: 'string', multiple: true, default: [] },
  'table-key': { type: 'string' },
  'iap-port': { type: 'string', default: '8003' },
  'allow-iap': { type: 'string', default: process.env.ALLOW_IAP || '1' },
} })

function listen(name, server, port, then) {
  server.listen(Number(port), '127.0.0.1', () => {
    console.log(name + ' http://127.0.0.1:' + server.address().port)
    then(server.address().port)
  })
}

const roots = {}
const files = http.createServer((req, res) => {
  const host = req.headers.host || ''
  const serve = roots[host] || (roots[host] = serveStatic(path.join(opt.files, host), { index: false }))
  serve(req, res, err => { res.statusCode = err ? err.status || 500 : 404; res.end() })
})

// Tables are made as an account would have them: --table NAME=KEY, KEY a string hash key.
function createTable(port, spec, done, existing) {
  const [TableName, key] = spec.split('=')
  const body = JSON.stringify({ TableName, KeySchema: [{ AttributeName: key, KeyType: 'HASH' }],
    AttributeDefinitions: [{ AttributeName: key, AttributeType: 'S' }],
    ProvisionedThroughput: { ReadCapacityUnits: 1, WriteCapacityUnits: 1 } })
  http.request({ host: '127.0.0.1', port, method: 'POST', headers: {
    'Content-Type': 'application/x-amz-json-1.0', 'X-Amz-Target': 'DynamoDB_20120810.CreateTable',
    'X-Amz-Date': '20200101T000000Z',
    Authorization: 'AWS4-HMAC-SHA256 Credential=local/20200101/us-east-1/dynamodb/aws4_request, SignedHeaders=host, Signature=0',
  } }, res => {
    res.resume().on('end', () => res.statusCode === 200 || existing ? done() : fail('CreateTable ' + spec + ': ' + res.statusCode))
  }).on('error', fail).end(body)
}

// The protocol's key, as IAPHelper gives it.
const key = Buffer.from('CHANGEME', 'utf8')
function des(encrypt, data) {
  const c = encrypt ? crypto.createCipheriv('des-ecb', key, null) : crypto.createDecipheriv('des-ecb', key, null)
  return Buffer.concat([c.update(data), c.final()])
}
const commits = []
const iap = http.createServer((req, res) => {
  if (req.method === 'GET' && req.url === '/commits') return res.end(JSON.stringify(commits))
  const chunks = []
  req.on('data', c => chunks.push(c)).on('end', () => {
    let request
    try { request = JSON.parse(des(false, Buffer.concat(chunks)).toString('utf8')) }
    catch (e) { res.statusCode = 400; return res.end(e.message) }
    const cmd = req.headers.cmd
    if (cmd === '2') commits.push(request)
    const reply = cmd === '1' || cmd === '2'
      ? { errorCode: 0, data: { allowIAP: Number(opt['allow-iap']) } }
      : { errorCode: 1, errorMsg: 'unknown cmd: ' + cmd }
    res.setHeader('Content-Type', 'application/octet-stream')
    res.end(des(true, JSON.stringify(reply)))
  })
})

function fail(e) { console.error(String(e)); process.exit(1) }

// DynamoDB requests pass through here to dynalite, so that a table can be made before its first use.
const ddb = dynalite({ createTableMs: 0 }), made = new Set()
let ddbPort
const ddbFront = http.createServer((req, res) => {
  const chunks = []
  req.on('data', c => chunks.push(c)).on('end', () => {
    const body = Buffer.concat(chunks)
    const forward = () => http.request({ host: '127.0.0.1', port: ddbPort, method: req.method, path: req.url, headers: req.headers }, r => {
      res.writeHead(r.statusCode, r.headers)
      r.pipe(res)
    }).on('error', e => { res.statusCode = 502; res.end(String(e)) }).end(body)
    let table
    try { table = JSON.parse(body).TableName } catch (e) {}
    if (!opt['table-key'] || typeof table !== 'string' || made.has(table)) return forward()
    made.add(table)
    createTable(ddbPort, table + '=' + opt['table-key'], forward, true)
  })
})

listen('files', files, opt['files-port'], () =>
  ddb.listen(0, '127.0.0.1', () => {
    ddbPort = ddb.address().port
    listen('dynamodb', ddbFront, opt['ddb-port'], () => {
      let left = opt.table.length + 1
      const next = () => { if (--left === 0) listen('iap', iap, opt['iap-port'], () => console.log('ready')) }
      opt.table.forEach(t => { made.add(t.split('=')[0]); createTable(ddbPort, t, next) })
      next()
    })
  }))
